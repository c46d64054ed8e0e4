using UnityEngine;
using System.Collections;

/// <summary>
/// This runs a copy of the tower and tries queued drop actions one at a time. Each finished try is
/// recorded in resultActionArray with its path in main-platform space.
/// </summary>
public class TestTower : Photon.MonoBehaviour {
	private TestState state;
	private GameObject main_platform = null;
	GameObject test_ground = null;
	GameObject test_platform = null;
	private Vector3 testStonePosition;
	private Quaternion testStoneRotation;
	private GameObject[] baseStones;
	private ArrayList setPlaces = null;
	private GameObject testStoneToPlace = null;
	private StoneAction currentStoneAction = null;
	private GameObject stoneChooserPanelOpponent;
	private float waitCopyStonesTime;
	public float maxCheckTime = 10.0f;
	private bool flgCheckDistance;
	private Vector2 lastCopyCheckTimePosition;
	private float lastCopyCheckTime;
	private float lastDistance;
	private Vector2 testPlatformSize;
	private Vector2 testPlatformStart;
	private GameObject[] originalStones = null;
	private GameObject[] copyStones = null;
	private int currMovePointID;
	private ArrayList checkActionArray = new ArrayList ();

	public ArrayList resultActionArray = new ArrayList ();
	private float waitFirstTime = 1.0f;
	public float maxStonePositionY = float.MinValue;

	public struct PointToMove
	{
		public Vector3 point;
		public float moveSpeed;
		public float needAngle;
		public float rotateSpeed;
		public float stayTime;
	}

	public class StoneAction
	{
		private const int BASIC_POINTS_NUM = 7;
		public byte stoneId;
		public Vector3 startPosition;
		public Vector3 targetPosition;
		public Vector3 endPosition;
		public float rotationZ;
		public float distance;
		public setStonePlace place;
		public int triesNum;
		public float moveStepAfterFall = 0.5f;
		public StoneActionDirection lastDirection;
		public float leftPointX = float.MinValue;
		public float rightPointX = float.MaxValue;
		public ArrayList pointsList = new ArrayList ();
		public StoneAction()
		{}
		public void GeneratePath(int currStonesNum, float maxStonePositionY)
		{
			pointsList.Clear ();

			// rotationZ of stone could be > 360 and < 360. We change it to be don't very large, because we go from current stone angle to needed
			if (rotationZ < 0 || rotationZ > 360) {
				int angleZ = (int)Mathf.Abs (rotationZ / 360);
				if (rotationZ < 0) {
					rotationZ += 360 + angleZ * 360;
				} else if (rotationZ > 360) {
					rotationZ -= angleZ * 360;
				}
			}

			float stoneStartPositionZ = startPosition.z;

			// sart position maybe < maximum of stones at platform ( setted manualy by user)
			if (startPosition.y < (maxStonePositionY + 5)) {
				startPosition.y = (maxStonePositionY + 5);
			}

			// point to move with params define position, how speed to move ( 0 = move at once), how fast need rotate, and how much time to wait after rotating at this place
			PointToMove point = new PointToMove ();
			point.point = startPosition;
			point.point.z = stoneStartPositionZ;
			point.moveSpeed = 0;
			point.needAngle = 0;
			point.rotateSpeed = 0;
			point.stayTime = 0;
			pointsList.Add (point);

			// calculated steps between current srart position and end position (target position)
			Vector3 distPosition = (targetPosition - startPosition);
			// The distance to the target is cut into seven equal steps. For example, dx = 7 gives
			// 1 per step, and the loop places points 1 to 5.
			float distPositionX = distPosition.x / BASIC_POINTS_NUM;
			float distPositionY = distPosition.y / BASIC_POINTS_NUM;
			float currPositionX = startPosition.x + distPositionX;
			float currPositionY = startPosition.y + distPositionY;

			float needOffsetX = distPosition.x;
			// randomly make long first steps, than they will be decreased
			float minOffset = needOffsetX / 3;
			float tmpOffsetRand = Random.Range (minOffset, needOffsetX);

			// max move speed of stone ( it will be random value from 0 to maxSpeed)
			float moveSpeed = stoneTransform.emulateMoveStoneMaxStep;

			// path of stone generate randomly, but we don't want to leave the way of them.
			// generate 7 steps, don't count first step and step to ground, where stone must be dropped ( see targetPosition)

			// need angle of stone rotation - it is random value too
			float needAngle = 0;
			// stones can rotare only by 180 degree
			float rotateSpeed = 180;
			// if stone drops im 90 - something degree - then stone need rotate once
			bool wasFirstRotate = false;
			for (int i = 1; i < BASIC_POINTS_NUM-1; i++) {
				float stayTime = 0;
				if (!wasFirstRotate) {
					// A pause is added with a chance of one half at each point, until the first
					// one is added.
					if (Random.Range (0, 2) == 0) {
						stayTime = Random.Range (0.5f, 1.4f);
						wasFirstRotate = true;
					}
				}

				// With more than three stones, the next-to-last point gets a pause, and the speed
				// is divided by 4 to 6 for this point and every point after it, so the stone comes
				// down slowly.
				if (currStonesNum > 3 && i == (BASIC_POINTS_NUM-2)) {
					stayTime = Random.Range (0.5f, 1.2f);
					moveSpeed /= Random.Range (4f, 6f);
				}
				// if need rotate - add point
				if (needAngle != rotationZ) {
					//add two points if stone will dropped with angle > 40 degree
					if( i >= 2 || (i >= 1 && rotationZ > 40)) {
						needAngle = rotationZ;
						stayTime = Random.Range (0.4f, 0.8f);
						point = new PointToMove ();
						point.point = new Vector3 (currPositionX, currPositionY, -5);
						point.point.z = stoneStartPositionZ;
						point.moveSpeed = moveSpeed;
						point.needAngle = needAngle;
						point.rotateSpeed = rotateSpeed;
						point.stayTime = stayTime;
					}
				}
				point = new PointToMove ();
				point.point = new Vector3 (currPositionX, currPositionY, -5);
				point.point.z = stoneStartPositionZ;
				point.moveSpeed = moveSpeed;
				point.needAngle = needAngle;
				point.rotateSpeed = rotateSpeed;
				point.stayTime = stayTime;

				// randomly change horisontal position
				if (tmpOffsetRand > 0) {
					float newOffset = Random.Range (0, tmpOffsetRand / 2);
					currPositionX += newOffset;
					tmpOffsetRand -= newOffset;
				}
				currPositionX += distPositionX;
				currPositionY += distPositionY;
				pointsList.Add (point);
			}

			// The last two points go to the target and then to the ground position, so the stone
			// falls past the target whenever it does not land on something.
			point = new PointToMove ();
			point.point = targetPosition;
			point.point.z = stoneStartPositionZ;
			point.moveSpeed = moveSpeed;
			point.needAngle = needAngle;
			point.rotateSpeed = 0;
			point.stayTime = 0;
			pointsList.Add (point);


			point = new PointToMove ();
			point.point = endPosition;
			point.point.z = stoneStartPositionZ;
			point.moveSpeed = moveSpeed;
			point.needAngle = needAngle;
			point.rotateSpeed = 0;
			point.stayTime = 0;
			pointsList.Add (point);

		}

		public Vector3[] GetCurrentPathPoints()
		{
			// Only positions are returned; speeds, angles and stay times are left out.
			Vector3[] tmpList = new Vector3[pointsList.Count];
			for (int i=0; i < pointsList.Count; i++) {
				tmpList [i] = ((PointToMove)pointsList [i]).point;
			}
			return tmpList;
		}
	}


	private enum TestState
	{
		NOTHING,
		INIT,
		INIT_CHOOSE_STONE,
		CHOOSE_STONE,
		MOVE,
		DELAY_BEFORE_MOVE,
		PREPARE_WAIT_STOP_STONES,
		WAIT_STOP_STONES
	}	
	public enum StoneActionDirection
	{
		UNKNOWN,
		LEFT,
		RIGHT
	}
		
	/// <summary>
	/// This resets the queues and the state but keeps the copy and test stones.
	/// </summary>
	public void ClearData()
	{
		// zero - all stop, don't do anything
		state = TestState.NOTHING;
		// list with position to check
		checkActionArray.Clear ();
		// list with position from checkArray, after test stone was dropped on platform
		resultActionArray.Clear ();
		waitCopyStonesTime = 0;
		// need or not to check how close now stone, compared to previous position
		flgCheckDistance = false;
	}


	// Use this for initialization
	void Start () {
		main_platform = GameObject.Find ("platform");
		// create copy of ground of stand ( test ground)
		GameObject origGround = GameObject.Find ("ground");
		test_ground = Object.Instantiate (origGround) as GameObject;
		test_ground.transform.SetParent (gameObject.transform);
		test_ground.transform.localPosition = new Vector3 (0, 0, 0);
		test_ground.name = "test_ground";
		// test platform is a child of ground
		test_platform = utils.FindChildByName (test_ground, "platform");
		if (test_platform != null) {
			test_platform.name = "test_platform";
		}
		// remember platorm position and size
		Vector2 boxSize = test_platform.GetComponent<BoxCollider2D> ().size;
		testPlatformStart.x = (test_platform.transform.position.x - boxSize.x / 2);
		testPlatformStart.y = (test_platform.transform.position.y + boxSize.y / 2);
	}

	public void InitCurrentTower()
	{
		ClearData ();
		maxStonePositionY = float.MinValue;
		
		// delete all copy stones from platform ( if they exists)
		for (int i = 0; i < test_platform.transform.childCount; i++) {
			GameObject copyStone = test_platform.transform.GetChild (i).gameObject;
			// Objects are retagged before Destroy, which takes effect only at the end of the
			// frame, so tag searches made in the same frame skip them.
			copyStone.tag = "DeletingNow";
			Destroy (copyStone);
		}

		// generate new list of copy stones, from stones of current stand
		originalStones = GameObject.FindGameObjectsWithTag ("Stone");
		copyStones = new GameObject[originalStones.Length];
		for (int i = 0; i < originalStones.Length; i++) {
			// set rirst position of copy stone
			Vector3 copyStonePos = originalStones [i].transform.position;
			// Copies are placed relative to the main platform and then parented to the test
			// platform with worldPositionStays false, so the copy sits at the same offset on the
			// test platform.
			copyStonePos -= main_platform.transform.position;
			copyStonePos.z = 0;
			// create copy of original stone
			GameObject newCopyStone = Instantiate (originalStones [i], copyStonePos, originalStones [i].transform.rotation) as GameObject;
			byte stoneID = stonesChooserScript.GetStoneID (originalStones [i]);
			newCopyStone.tag = "CopyStone";
			newCopyStone.name = originalStones [i].name;
			newCopyStone.GetComponent<PolygonCollider2D> ().enabled = true;
			// make it unable to interract so emulated copy stones not able to colide with real stones
			newCopyStone.GetComponent<PhotonView> ().enabled = false;
			newCopyStone.GetComponent<stoneNetwork> ().enabled = false;
			newCopyStone.GetComponent<stoneDragTrigger> ().enabled = false;
			newCopyStone.GetComponent<Rigidbody2D> ().isKinematic = true;
			// set parent of stone
			newCopyStone.transform.localPosition = copyStonePos;
			newCopyStone.transform.SetParent (test_platform.transform, false);

			newCopyStone.GetComponent<Rigidbody2D> ().velocity = originalStones [i].GetComponent<Rigidbody2D> ().velocity;
			newCopyStone.GetComponent<Rigidbody2D> ().angularVelocity = originalStones [i].GetComponent<Rigidbody2D> ().angularVelocity;

			// remember copy of currernt stone
			copyStones [i] = newCopyStone;

			if (maxStonePositionY < copyStonePos.y) {
				maxStonePositionY = copyStonePos.y;
			}
		}

		// maxStonePositionY is collected as a local height and then turned into a world height by
		// adding the test platform's height.
		maxStonePositionY += test_platform.transform.position.y;
	}

	// if stone was chosen from stone selection panel
	public bool ReloadAndStartCheckStone (int stoneID)
	{
		ClearData ();
		// remember all availabe stones
		baseStones = GameObject.Find ("onlineModeScript").GetComponent<onlineMode> ().stones;
		string reqStoneName = "stone" + stoneID.ToString();
		// check, what stone id we need and look for it in array of all stones
		GameObject reqStone = null;
		foreach (GameObject stoneItem in baseStones) {
			if (stoneItem.name == reqStoneName) {
				reqStone = stoneItem;
				break;
			}
		}
		// if we can not locate requested stone - break
		if (reqStone == null) {
			return false;
		}

		// the first dropping with big sleep time is always breaking
		// don't let first waiting is more than 1 second
		waitFirstTime = maxCheckTime / 2;
		if (waitFirstTime > 1) {
			waitFirstTime = 1;
		}

		// reset previously generated test stone
		for (int i = 0; i < test_platform.transform.childCount; i++) {
			GameObject copyStone = test_platform.transform.GetChild (i).gameObject;
			if (copyStone.tag == "RawCopyStone") {
				copyStone.tag = "DeletingNow";
				Destroy (copyStone);
			}
		}

		testStoneToPlace = null;

		// reinit all copy stone according to position and speed of original ( current) stones
		if (copyStones == null || originalStones == null) {
			return false;
		}
		// Copies are matched to originals by index, so a tower that changed since InitCurrentTower
		// has to be copied again first.
		if (copyStones.Length != originalStones.Length) {
			return false;
		}
		for (int i = 0; i < copyStones.Length; i++) {
			copyStones [i].GetComponent<Rigidbody2D> ().isKinematic = true;
			Vector3 copyStonePosition = originalStones [i].transform.position - main_platform.transform.position;
			copyStones [i].transform.localPosition = copyStonePosition;
			copyStones [i].transform.rotation = originalStones [i].transform.rotation;
			copyStones [i].GetComponent<Rigidbody2D> ().velocity = originalStones [i].GetComponent<Rigidbody2D> ().velocity;
			copyStones [i].GetComponent<Rigidbody2D> ().angularVelocity = originalStones [i].GetComponent<Rigidbody2D> ().angularVelocity;

		}

		// calculate free places 
		setPlaces = GetSetPlaceArray (0.01f);
		// calculated needed platform position
		stoneChooserPanelOpponent = GameObject.Find ("onlineModeScript").GetComponent<onlineMode> ().stoneChooserPanelOpponent;
		// The test stone starts where the opponent's chooser panel is relative to the main
		// platform, moved over to the test platform.
		Vector3 testStonePlatformPosition = test_platform.transform.position + (stoneChooserPanelOpponent.transform.position - main_platform.transform.position);
		// create test stone and set needed params
		testStoneToPlace = Instantiate (reqStone) as GameObject;
		testStoneToPlace.GetComponent<SpriteRenderer> ().enabled = true;
		testStoneToPlace.transform.localScale = new Vector3 (1, 1, 1);
		testStoneToPlace.transform.position = testStonePlatformPosition;
		testStoneToPlace.transform.rotation = Quaternion.Euler (0, 0, 0);
		testStoneToPlace.tag = "RawCopyStone";
		testStoneToPlace.name = "stone" + stoneID.ToString();
		testStoneToPlace.transform.SetParent (test_platform.transform);
		testStoneToPlace.GetComponent<stoneTransform> ().enabled = true;
		// remember stone original position and rotation to restore it for each new test moving
		testStonePosition = testStoneToPlace.transform.position;
		testStoneRotation = testStoneToPlace.transform.rotation;
		state = TestState.INIT;
		return true;
	}


	// get list with places, where we can place test stone
	private ArrayList GetSetPlaceArray(float cStepX)
	{
		GameObject stoneChooserPanelOpponent = GameObject.Find ("onlineModeScript").GetComponent<onlineMode> ().stoneChooserPanel;
		float startX = 0;
		float endY = stoneChooserPanelOpponent.transform.position.y + stoneChooserPanelOpponent.GetComponent<stonesChooserScript> ().elementHeight / 2;
		if (test_platform == null) {
			return null;
		}

		for (int i = 0; i < test_platform.transform.childCount; i++) {
			GameObject stone = test_platform.transform.GetChild (i).gameObject;
			if (stone.tag == "CopyStone") {
				// Rays start at least 3 above the highest copy stone, so they begin above the
				// whole tower.
				if ((stone.transform.position.y + 3) > endY) {
					endY = stone.transform.position.y + 3;
				}
			}
		}

		startX = test_platform.transform.position.x;
		Vector2 boxSize = test_platform.GetComponent<BoxCollider2D> ().size;
		float startSetX = test_platform.transform.position.x - boxSize.x/2;
		float endSetX = startSetX + boxSize.x;

		// record arrays of possible places
		ArrayList recordSetPlaces = new ArrayList ();

		// create ray to check which objects will be under point and fin free place
		Vector2 rayPoint;
		rayPoint = new Vector2 ();
		Vector2 rayDirection = new Vector2 (0, -1);

		// create ray from all points in range and write info about it in array
		for (float iX = startSetX; iX <= endSetX; iX += cStepX) {
			rayPoint.x = iX;
			rayPoint.y = endY;
			// The UI layer is left out so panels do not block the rays.
			RaycastHit2D hitPoint = Physics2D.Raycast (rayPoint, rayDirection, float.MaxValue, ~(1 << LayerMask.NameToLayer ("UI")));
			if (hitPoint.collider != null) {
				if (hitPoint.collider.gameObject == test_ground) {
					continue;
				}
				setStonePlace currSetPlace = null;
				// Neighboring hits on the same object are merged into one place, and its lengthX
				// grows by one step for each hit.
				if (recordSetPlaces.Count > 0) {
					currSetPlace = (setStonePlace)recordSetPlaces [recordSetPlaces.Count - 1];
					if (currSetPlace.gameObject != hitPoint.collider.gameObject) {
						currSetPlace = null;
					}
				}
				if (currSetPlace == null) {
					currSetPlace = new setStonePlace ();
					currSetPlace.gameObject = hitPoint.collider.gameObject;
					currSetPlace.startX = hitPoint.point.x;
					recordSetPlaces.Add (currSetPlace);
				}
				currSetPlace.lengthX += cStepX;
				currSetPlace.pointsArray.Add (hitPoint.point);
			}
		}
		return recordSetPlaces;
	}
		
	private Vector2 GetCenterOfMassAllStones()
	{
		Vector2 currCenterOfMass = new Vector2 (0, 0);
		float resMass = 0;
		float tmpCenterX = 0;
		float tmpCenterY = 0;

		if (test_platform == null) {
			return currCenterOfMass;
		}

		for (int i = 0; i < test_platform.transform.childCount; i++) {
			GameObject stone = test_platform.transform.GetChild (i).gameObject;
			if (stone.tag == "CopyStone") {
				float currSet = stone.GetComponent<Rigidbody2D> ().mass;
				resMass += currSet;
				tmpCenterX += stone.GetComponent<Rigidbody2D> ().centerOfMass.x*currSet;
				tmpCenterY += stone.GetComponent<Rigidbody2D> ().centerOfMass.y*currSet;
			}
		}
		currCenterOfMass.x = tmpCenterX/resMass;
		currCenterOfMass.y = tmpCenterY/resMass;

		return currCenterOfMass;
	}
		
	private float AngleForPoint(Vector2 centerPoint, float length,float cStepX)
	{
		float angleResult = 0;
		GameObject stoneChooserPanelOpponent = GameObject.Find ("onlineModeScript").GetComponent<onlineMode> ().stoneChooserPanel;
		float startX = 0;
		float endY = stoneChooserPanelOpponent.transform.position.y + stoneChooserPanelOpponent.GetComponent<stonesChooserScript> ().elementHeight / 2;
		if (test_platform == null) {
			return 0;
		}

		for (int i = 0; i < test_platform.transform.childCount; i++) {
			GameObject stone = test_platform.transform.GetChild (i).gameObject;
			if (stone.tag == "CopyStone") {
				if ((stone.transform.position.y + 3) > endY) {
					endY = stone.transform.position.y + 3;
				}
			}
		}

		startX = test_platform.transform.position.x;
		float startSetX = centerPoint.x - length / 2;
		float endSetX = centerPoint.x + length / 2;


		// create ray from all points in range and write info about it in array
		ArrayList recordSetPlaces = new ArrayList ();
		Vector2 rayPoint;
		rayPoint = new Vector2 ();
		Vector2 rayDirection = new Vector2 (0, -1);
		for (float iX = startSetX; iX <= endSetX; iX += cStepX) {
			rayPoint.x = iX;
			rayPoint.y = endY;
			RaycastHit2D hitPoint = Physics2D.Raycast (rayPoint, rayDirection, float.MaxValue, ~(1 << LayerMask.NameToLayer ("UI")));
			if (hitPoint.collider != null) {
				if (hitPoint.collider.gameObject == test_ground) {
					continue;
				}
				recordSetPlaces.Add (hitPoint.point);
			}
		}
		return angleResult;
	}
		
	public void makeAllStonesDynamic()
	{
		for (int i = 0; i < test_platform.transform.childCount; i++) {
			GameObject stone = test_platform.transform.GetChild (i).gameObject;
			Rigidbody2D objRigidbody = stone.GetComponent<Rigidbody2D>();
			objRigidbody.isKinematic = false;
		}
	}

	// called from colide detect trigger
	public void WasCollisionTestStone(GameObject stone)
	{
		// test stone drop on some stone
		if (stone == testStoneToPlace) {
			// Contact counts only while the stone is moving or in the short delay, so later
			// collisions during settling do not restart the wait.
			if (state == TestState.MOVE || state == TestState.DELAY_BEFORE_MOVE) {
				state = TestState.PREPARE_WAIT_STOP_STONES;
			}
		}
	}

	public void WasCollisionWithTestGround (GameObject stone)
	{
		// stone lost smarted way, need to save some from list and try again with other already generated lost
		if (state == TestState.WAIT_STOP_STONES || state == TestState.PREPARE_WAIT_STOP_STONES) {
			if (testStoneToPlace != null && currentStoneAction != null) {
				currentStoneAction.triesNum++;

				//don't try more than 4 times with blank
				if (currentStoneAction.triesNum <= 4) {
					// A positive value means the stone fell off to the left of the target, so the
					// target moves right; otherwise it moves left.
					float distToTargetPos = currentStoneAction.targetPosition.x - testStoneToPlace.transform.position.x;
					if (distToTargetPos > 0) {
						// check for right direction first
						if ((currentStoneAction.targetPosition.x + currentStoneAction.moveStepAfterFall) >= (currentStoneAction.rightPointX) ||
						    currentStoneAction.lastDirection == StoneActionDirection.LEFT) {
							currentStoneAction.moveStepAfterFall /= 2;
						}
						currentStoneAction.targetPosition.x += currentStoneAction.moveStepAfterFall;
						// Each move stores the new target as the bound on that side, so later
						// moves in the other direction halve their step before crossing it.
						currentStoneAction.rightPointX = currentStoneAction.targetPosition.x;
						currentStoneAction.lastDirection = StoneActionDirection.RIGHT;
					} else {
						if ((currentStoneAction.targetPosition.x - currentStoneAction.moveStepAfterFall) <= currentStoneAction.leftPointX || 
						    currentStoneAction.lastDirection == StoneActionDirection.RIGHT) {
							currentStoneAction.moveStepAfterFall /= 2;
						}
						currentStoneAction.targetPosition.x -= currentStoneAction.moveStepAfterFall;
						currentStoneAction.leftPointX = currentStoneAction.targetPosition.x;
						currentStoneAction.lastDirection = StoneActionDirection.LEFT;
					}
					// add new check point to needed check queue
					checkActionArray.Add (currentStoneAction);
					currentStoneAction = null;
				}
			}
			InitStones ();
		}
	}

	// Bool to detect is test tower now live
	public bool DoYouWorkingNow()
	{
		if (state == TestState.NOTHING) {
			return false;
		} else {
			return true;
		}
	}

	/// <summary>
	/// This clears every test tower first, so no running state machine keeps using the stones
	/// destroyed below.
	/// </summary>
	public static void DeleteAllCopyStones ()
	{
		// reset states of all test towers, available now
		GameObject[] testTowers = GameObject.FindGameObjectsWithTag ("TestTower");
		foreach (GameObject testTower in testTowers) {
			testTower.GetComponent<TestTower> ().ClearData ();
		}

		// delete all created stones and test stone - they are some childs of platform from current ground
		GameObject[] copyStones = GameObject.FindGameObjectsWithTag ("RawCopyStone");
		foreach (GameObject stoneItem in copyStones) {
			stoneItem.tag = "DeletingNow";
			Destroy (stoneItem);
		}
		GameObject[] copyStones2 = GameObject.FindGameObjectsWithTag ("CopyStone");
		foreach (GameObject stoneItem in copyStones2) {
			stoneItem.tag = "DeletingNow";
			Destroy (stoneItem);
		}

	}

	// need stop all stones and restart first step - scan for free position for next stone
	private void InitStones()
	{
		// if no test stone - no things to do - do nothing, wait 
		if (testStoneToPlace == null || checkActionArray.Count < 1) {
			state = TestState.NOTHING;
			return;
		}

		testStoneToPlace.transform.position = testStonePosition;
		testStoneToPlace.transform.rotation = testStoneRotation;

		// Each copy stone is made kinematic before being moved back to the original's position, so
		// it can be repositioned without the physics step pushing it; it is woken again so the
		// next step simulates it.
		for (int i = 0; i < copyStones.Length; i++) {
			copyStones [i].GetComponent<Rigidbody2D> ().Sleep ();
			copyStones [i].GetComponent<Rigidbody2D> ().isKinematic = true;
			copyStones [i].GetComponent<Rigidbody2D> ().velocity = originalStones [i].GetComponent<Rigidbody2D> ().velocity;
			copyStones [i].GetComponent<Rigidbody2D> ().angularVelocity = originalStones [i].GetComponent<Rigidbody2D> ().angularVelocity;

			Vector3 copyStonePosition = originalStones [i].transform.position - main_platform.transform.position;
			copyStones [i].transform.localPosition = copyStonePosition;
			copyStones [i].transform.rotation = originalStones [i].transform.rotation;

			copyStones [i].GetComponent<Rigidbody2D> ().WakeUp ();

		}

		// Actions are taken in queue order, so the first entry is tried first and a retry added by
		// WasCollisionWithTestGround is tried after every action already queued.
		currentStoneAction = (StoneAction)checkActionArray [0];
		checkActionArray.RemoveAt (0);

		testStoneToPlace.GetComponent<Rigidbody2D> ().Sleep ();
		testStoneToPlace.GetComponent<stoneTransform> ().SetFirstTouchToMove ();
		testStoneToPlace.GetComponent<Rigidbody2D> ().WakeUp ();
		currentStoneAction.startPosition = testStoneToPlace.transform.position;
		currentStoneAction.endPosition = test_ground.transform.position;
		// The path is generated only after startPosition and endPosition are refreshed here,
		// because GeneratePath starts from startPosition and ends at endPosition and would
		// otherwise reuse values from an earlier try.
		currentStoneAction.GeneratePath (copyStones.Length, maxStonePositionY);

		waitCopyStonesTime = 0;
		state = TestState.DELAY_BEFORE_MOVE;
	}

	void FixedUpdate () {
		switch (state) {
		// all doing, nothing
		case TestState.NOTHING:
			break;

		// generate all check options array and go to next step - use them one-by-one and stop if will be some decision
		case TestState.INIT:
			if (testStoneToPlace == null) {
				state = TestState.NOTHING;
				break;
			}
			{
				float freeWidth = 0;
				float maxWidth = 0;
				setStonePlace biggestPlace = null;
				for (int i = 0; i < setPlaces.Count; i++) {
					setStonePlace placeOption = (setStonePlace)setPlaces [i];
					freeWidth += placeOption.lengthX;
					// When all places have the same width, the biggestPlace == null check makes
					// the first place win.
					if (maxWidth < placeOption.lengthX || biggestPlace == null) {
						biggestPlace = placeOption;
						maxWidth = placeOption.lengthX;
					}
				}

				StoneAction tmpBiggest = null;
				if (biggestPlace != null) {
					tmpBiggest = new StoneAction ();
					tmpBiggest.stoneId = stonesChooserScript.GetStoneID (testStoneToPlace);
					tmpBiggest.startPosition = testStoneToPlace.transform.position;
					byte placeID = stonesChooserScript.GetStoneID( biggestPlace.gameObject );
					// 255 is the id GetStoneID gives for an object that is not a known stone, so
					// the middle of the free span is used as the target instead of a stone's
					// center of mass.
					if (placeID != 255) {
						tmpBiggest.targetPosition = new Vector3 (biggestPlace.gameObject.GetComponent<Rigidbody2D> ().worldCenterOfMass.x, biggestPlace.gameObject.GetComponent<Rigidbody2D> ().worldCenterOfMass.y,0);
						Quaternion placeRotationQuaternion = biggestPlace.gameObject.transform.rotation;
						Vector3 placeRotation = placeRotationQuaternion.eulerAngles;
						float needRotZ = placeRotation.z;
						// Places tilted between 90 and 260 degrees are turned by 180 degrees so
						// the stone is laid roughly the same way up as the place; any other tilt
						// is copied as it is.
						if( needRotZ>90 && needRotZ<260) {
							tmpBiggest.rotationZ = needRotZ + 180f;
						} else {
							tmpBiggest.rotationZ = needRotZ;
						}
					} else {
						tmpBiggest.targetPosition = new Vector3 (biggestPlace.startX+biggestPlace.lengthX/2,test_platform.transform.position.y,0);
						tmpBiggest.rotationZ = 0;
					}
					tmpBiggest.endPosition = test_ground.transform.position;
					tmpBiggest.place = biggestPlace;
					tmpBiggest.distance = 0;
					checkActionArray.Add (tmpBiggest);
				} else {
					// stone can drop to place with standard size and rotation
					tmpBiggest = new StoneAction ();
					tmpBiggest.stoneId = stonesChooserScript.GetStoneID (testStoneToPlace);
					tmpBiggest.startPosition = testStoneToPlace.transform.position;
					tmpBiggest.targetPosition = test_platform.transform.position;
					tmpBiggest.endPosition = test_ground.transform.position;
					tmpBiggest.rotationZ = 0;
					tmpBiggest.distance = 0;
					tmpBiggest.place = null;
					checkActionArray.Add (tmpBiggest);
				}

				// context with bigest X places and with more lean and vise versa
				if (tmpBiggest != null) {
					StoneAction tmpBiggest2 = new StoneAction ();
					tmpBiggest2.stoneId = tmpBiggest.stoneId;
					tmpBiggest2.startPosition = tmpBiggest.startPosition;
					tmpBiggest2.targetPosition = tmpBiggest.targetPosition;
					tmpBiggest2.endPosition = tmpBiggest.endPosition;
					tmpBiggest2.distance = tmpBiggest.distance;
					tmpBiggest2.place = tmpBiggest.place;
					// A second action tries the same target turned by 180 degrees. For example,
					// 270 becomes 450 and then 90.
					tmpBiggest2.rotationZ = tmpBiggest.rotationZ + 180f;
					if (tmpBiggest2.rotationZ > 360) {
						tmpBiggest2.rotationZ -= 360f;
					}
					checkActionArray.Add (tmpBiggest2);
				}

				state = TestState.INIT_CHOOSE_STONE;
				break;
			}
		// curent check path is ready and we must start using it from beginning
		case TestState.INIT_CHOOSE_STONE:
			//start all test from beginning
			InitStones ();
			break;

		// waint some time after reinit. cause body js still do some little changes and copy stone can catch it even if only rigidbody velocity was changed
		case TestState.DELAY_BEFORE_MOVE:
			waitCopyStonesTime += Time.fixedDeltaTime;
			if (waitCopyStonesTime > (0.2f)) {
				// currMovePointID is reset only here, so every new path is followed from its first
				// point.
				waitCopyStonesTime = 0;
				currMovePointID = 0;
				state = TestState.MOVE;
			}
			break;
		
		// after stones numbers were choosen - move stone to target platform
		case TestState.MOVE:
			if (testStoneToPlace == null) {
				state = TestState.NOTHING;
				break;
			} else if (currentStoneAction == null || currentStoneAction.pointsList == null || currentStoneAction.pointsList.Count <= currMovePointID) {
				// nothing was done - try to drop again
				state = TestState.INIT_CHOOSE_STONE;
				break;
			} else {
				PointToMove targetToMove = (PointToMove)currentStoneAction.pointsList [currMovePointID];
				// if move speed to point < 0.001 than we can move stone to position at once
				if (targetToMove.moveSpeed <= 0) {
					testStoneToPlace.transform.position = targetToMove.point;
				} else {
					testStoneToPlace.transform.position = Vector3.MoveTowards (testStoneToPlace.transform.position, targetToMove.point, targetToMove.moveSpeed * Time.fixedDeltaTime);
				}
				// The stone moves to the next point only when it reaches this one exactly;
				// MoveTowards never overshoots, so the equality does become true. Each point's
				// rotation and stay fields are not read here; the stone is set to the action's
				// rotationZ at every point it reaches.
				if (testStoneToPlace.transform.position == targetToMove.point) {
					// if angle was changed - needAngle != rotationZ
					Quaternion placeRotationQuaternion = testStoneToPlace.transform.rotation;
					Vector3 placeRotation = placeRotationQuaternion.eulerAngles;
					if (placeRotation.z != currentStoneAction.rotationZ) {
						testStoneToPlace.transform.rotation = Quaternion.Euler (0, 0, currentStoneAction.rotationZ);
					}
					currMovePointID++;
				}
				break;
			}
		// initialisatio before wait stone drop
		case TestState.PREPARE_WAIT_STOP_STONES:
			flgCheckDistance = false;
			lastCopyCheckTime = waitCopyStonesTime = 0;
			lastDistance = 1000;
			state = TestState.WAIT_STOP_STONES;
			break;

		// after test stone was moved - wait while all child stones will fall down or goes to other place ( than save info about check)
		case TestState.WAIT_STOP_STONES:
			waitCopyStonesTime += Time.fixedDeltaTime;
			bool isAllStopped = true;
			bool isNeedInitAgain = false;

			// condition to stop - all stones goes fall and goes to sleep
			for (int i = 0; i < test_platform.transform.childCount; i++) {
				GameObject copyStone = test_platform.transform.GetChild (i).gameObject;
				if (copyStone.GetComponent<Rigidbody2D> ().IsSleeping () == false) {
					isAllStopped = false;
					break;
				}
			}

			if (isAllStopped == true) {
				// after all srones stop and goes to sleep - add result position od test stone to action,
				// useful for any computations - there will not be any error, caused by random movement
				StoneAction tmpBiggest = new StoneAction ();
				tmpBiggest.place = currentStoneAction.place;
				tmpBiggest.stoneId = currentStoneAction.stoneId;
				tmpBiggest.triesNum = currentStoneAction.triesNum;
				tmpBiggest.rotationZ = currentStoneAction.rotationZ;
				tmpBiggest.distance = 0;
				// Results are moved from test-platform space into main-platform space by taking
				// off the test platform position and adding the main one, so the path can be
				// replayed on the real tower.
				tmpBiggest.startPosition = currentStoneAction.startPosition - test_platform.transform.position + main_platform.transform.position;
				tmpBiggest.targetPosition = currentStoneAction.targetPosition - test_platform.transform.position + main_platform.transform.position;
				tmpBiggest.pointsList.Clear ();
				// remove all points from action list to allow recalculate them in actual my own position ( cause difference in start and other)
				for (int i = 0; i < currentStoneAction.pointsList.Count; i++) {
					PointToMove cpoint = (PointToMove)currentStoneAction.pointsList [i];
					// PointToMove is a struct, so cpoint is a copy and changing it leaves the
					// action's own path points unchanged.
					cpoint.point = cpoint.point - test_platform.transform.position + main_platform.transform.position;
					tmpBiggest.pointsList.Add (cpoint);
				}
				// add result
				resultActionArray.Add (tmpBiggest);
				// Both ways of finishing go back to INIT_CHOOSE_STONE, which starts the next
				// queued action. Once the queue is empty, InitStones sets the state to NOTHING.
				isNeedInitAgain = true;
			} else {
				// Distance checks begin only after waitFirstTime, which ReloadAndStartCheckStone
				// sets to at most 1 second.
				if (!flgCheckDistance && waitCopyStonesTime >= waitFirstTime) {
					// maybe we copy stone from incorrect place (not after all copy stones was moved), so lets wait
					lastCopyCheckTimePosition = testStoneToPlace.transform.position;
					flgCheckDistance = true;
					lastCopyCheckTime = waitCopyStonesTime;
				} else if (flgCheckDistance) {
					float timeDelta = waitCopyStonesTime - lastCopyCheckTime;
					// record distance to check how stop stone ( maybe it is jumping on one place and never stop)
					if (timeDelta >= 1) {
						Vector2 newPosition = testStoneToPlace.transform.position;
						lastDistance = Vector2.Distance (newPosition, lastCopyCheckTimePosition);
						lastCopyCheckTimePosition = newPosition;
						lastCopyCheckTime = waitCopyStonesTime;
					}
					// it the test stone was moved on small distance 1 second ago - lets stop
					if (lastDistance < 0.03f || waitCopyStonesTime >= maxCheckTime) {
						StoneAction tmpBiggest = new StoneAction ();
						tmpBiggest.place = currentStoneAction.place;
						tmpBiggest.stoneId = currentStoneAction.stoneId;
						tmpBiggest.triesNum = currentStoneAction.triesNum;
						tmpBiggest.rotationZ = currentStoneAction.rotationZ;
						tmpBiggest.distance = lastDistance;
						tmpBiggest.startPosition = currentStoneAction.startPosition - test_platform.transform.position + main_platform.transform.position;
						tmpBiggest.targetPosition = currentStoneAction.targetPosition - test_platform.transform.position + main_platform.transform.position;
						tmpBiggest.pointsList.Clear ();
						for (int i = 0; i < currentStoneAction.pointsList.Count; i++) {
							PointToMove cpoint = (PointToMove)currentStoneAction.pointsList [i];
							cpoint.point = cpoint.point - test_platform.transform.position + main_platform.transform.position;
							tmpBiggest.pointsList.Add (cpoint);
						}
						resultActionArray.Add (tmpBiggest);
						isNeedInitAgain = true;
					}
				}
			}
			if (isNeedInitAgain) {
				state = TestState.INIT_CHOOSE_STONE;
			}
			break;

		// normally we never came there
		default:
			state = TestState.NOTHING;
			break;
		}
	}
}
