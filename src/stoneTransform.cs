/*
 * Lets the player drag a stone with a real or emulated pointer, eases it toward the drag target
 * each frame, and freezes it into the tower on its first contact. Update reads the mode from the
 * "scripts" object: mode 1 is single player, and mode 2 is online, where dragging needs both side
 * checks to agree or emulated input. A drag records the stone's start and the tap point in
 * firstTouch, stoneBeginPos and firstTapPos, then writes stoneTargetPosition and sets flgNeedMove.
 * OnCollisionEnter2D runs the landing once, while collisionFuncEnabled is set, and a later hit on
 * "ground" ends the game. FirstInit must run before Update, because Update dereferences scripts.
 */
using UnityEngine;
using UnityEngine.UI;

public class stoneTransform : MonoBehaviour {
	/// <summary>
	/// While true, Update ignores pointer input and cancels any pending move; the landing code and
	/// SetFirstTouchToMove set it back to true.
	/// </summary>
	internal bool blockTouches = true;
	public Camera cameraMain;
	public GameObject singleModeScript;
	public GameObject onlineModeScript;
	public float disappearMinX;
	public float disappearMaxX;
	public float disappearMinY;
	internal GameObject scripts;

	/// <summary>
	/// Holds the last value PrepareCenterOfMass wrote to the Rigidbody2D.
	/// </summary>
	public Vector2 centerOfMass;

	/// <summary>
	/// World units per second the stone may travel toward its target; at 60 fps that is about 0.167
	/// units per frame, and half that with emulated input.
	/// </summary>
	public static float moveStoneMaxStep = 10f;
	public static float emulateMoveStoneMaxStep = 5f;

	public int points;

	public MouseEmulate mouseEmulate = new MouseEmulate();

	/// <summary>
	/// These three helpers switch between Input and mouseEmulate on flgMouseEmulate, so scripted
	/// input goes through the same drag code as a real mouse.
	/// </summary>
	private bool GetMouseButtonUp() {
		if (flgMouseEmulate) {
			return mouseEmulate.GetMouseButtonUp();
		} else {
			return Input.GetMouseButtonUp(0);
		}
	}

	private bool GetMouseButtonDown() {
		if (flgMouseEmulate) {
			return mouseEmulate.GetMouseButtonDown();		
		} else {
			return Input.GetMouseButtonDown(0);
		}
	}

	/// <summary>
	/// Only x and y of the result are used by the drag math; z is replaced with the stone's own z.
	/// </summary>
	private Vector3 GetMouseWorldPosition() {
		if (flgMouseEmulate) {
			return mouseEmulate.worldPosition;
		} else {
			return cameraMain.ScreenToWorldPoint(Input.mousePosition);
		}
	}

	private GameObject tools;
	private GameObject unityNetworkHandler;

	/// <summary>
	/// The firstInit guard makes repeat calls harmless, so other code can call this before Start
	/// does. References set in the inspector are kept, and the target starts at the current
	/// position, so nothing moves until a drag begins.
	/// </summary>
	public void FirstInit() {
		if (!firstInit) {
			tools = GameObject.Find("tools");
			scripts = GameObject.Find("scripts");
			
			collisionFuncEnabled = true;
			flgNeedMove = false;
			
			firstParent = transform.parent;
			stoneTargetPosition = transform.position;

			if (cameraMain == null) {
				cameraMain = GameObject.Find("cameraMain").GetComponent<Camera>();
			}
			
			if (singleModeScript == null) {
				singleModeScript = GameObject.Find("singleModeScript");
			}
			
			if (onlineModeScript == null) {
				onlineModeScript = GameObject.Find("onlineModeScript");
			}
			
			if (unityNetworkHandler == null) {
				unityNetworkHandler = GameObject.Find("unityNetwork");
			}
			
			firstInit = true;
		}
	}

	// Use this for initialization
	void Start () {
		FirstInit();
	}

	private Vector2 firstTapPos;
	private Vector2 secondTapPos;
	private Vector2 stoneBeginPos;
	private Vector2 currentFirstTouchPos;
	private Vector2 firstTouchPos;
	private Vector2 currentRotation;

	internal bool firstTouch = false;

	private int i = 0;
	private int j = 0;

	/// <summary>
	/// Starts a drag from the current pointer position; anyWay restarts a drag that is already
	/// running and rebases it on the present pointer and stone positions.
	/// </summary>
	public void SetFirstTouch(bool anyWay = false) {
		if ( !firstTouch || anyWay ) {
			stoneBeginPos = transform.position;
			firstTapPos = GetMouseWorldPosition();
			firstTouch = true;
		}
	}

	/// <summary>
	/// Switches the stone to emulated input and gets its body ready to be dragged: the collider is
	/// on, the drag trigger is off, the body is dynamic with no gravity, and collision handling is
	/// armed. blockTouches is still set, so Update won't move it until something clears that flag.
	/// </summary>
	public void SetFirstTouchToMove() {
		flgMouseEmulate = true;
		GetComponent<PolygonCollider2D>().enabled = true;
		GetComponent<stoneDragTrigger>().enabled = false;
		GetComponent<Rigidbody2D>().isKinematic = false;
		GetComponent<Rigidbody2D>().velocity.Set(0f, 0f);
		GetComponent<Rigidbody2D>().angularVelocity = 0f;
		GetComponent<Rigidbody2D>().gravityScale = 0f;
		collisionFuncEnabled = true;
		blockTouches = true;
	}

	private Quaternion beginRotation;
	private Quaternion endRotation;
	internal bool collisionFuncEnabled = false;
	internal Transform firstParent;

	private Vector3 stoneCurrentPos = new Vector3();
	public Vector3 stoneTargetPosition;
	public bool flgNeedMove;

	private bool firstInit = false;
	public bool flgMouseEmulate = false;

	// Update is called once per frame
	void Update () {
		
		// The value of scripts comes from FirstInit, which must have run first.
		switch (scripts.GetComponent<gameMode>().mode) {
		case 1:
			//singleMode
			if ( Time.timeScale >= 1f && !singleModeScript.GetComponent<singleMode>().dragOn
				&& GetComponent<SpriteRenderer>().enabled
				&& !GetComponent<Animation>().isPlaying ) {
		
				// While either of the first two children reports mouseDown, the frame is skipped
				// and flgNeedMove is left as it is, so rotating and dragging never act in the same
				// frame.
				if ( transform.childCount >= 2 &&
					(transform.GetChild(0).GetComponent<stoneRotate>().mouseDown 
						|| transform.GetChild(1).GetComponent<stoneRotate>().mouseDown) ) {
					return;
				}

				// Detaching first means the world position set below is not offset by a parent.
				transform.parent = null;

				if ( !blockTouches ) {
					// Release is checked before press, so a press in the same frame as a release
					// starts a new drag.
					if ( GetMouseButtonUp() && firstTouch ) {
						firstTouch = false;
					}
					if ( GetMouseButtonDown() && !firstTouch ) {
						stoneBeginPos = transform.position;
						firstTapPos = GetMouseWorldPosition();
						firstTouch = true;
					}

					if ( firstTouch ) {
						currentFirstTouchPos = GetMouseWorldPosition();
						// Target = stone start + pointer offset since the tap. Example: the stone
						// starts at (2,3) and the tap was at (0,0); with the pointer now at
						// (1,-0.5), the target is (3,2.5), keeping the stone's z.
						stoneCurrentPos.Set(stoneBeginPos.x + currentFirstTouchPos.x - firstTapPos.x,
						                    stoneBeginPos.y + currentFirstTouchPos.y - firstTapPos.y,
						                    transform.position.z);
						
						stoneTargetPosition = stoneCurrentPos;
						flgNeedMove = true;
						
						// The body stays dynamic with zero gravity, so it can hit other stones
						// during the drag without falling.
						GetComponent<PolygonCollider2D>().enabled = true;
						GetComponent<Rigidbody2D>().isKinematic = false;
						GetComponent<Rigidbody2D>().velocity.Set(0f, 0f);
						GetComponent<Rigidbody2D>().angularVelocity = 0f;
						GetComponent<Rigidbody2D>().gravityScale = 0f;
					}
					
					if ( flgNeedMove ) {
						if ( stoneTargetPosition != transform.position ) {
							// MoveTowards returns the target exactly once it is within one step,
							// so the equality test below reliably ends the move.
							transform.position = Vector3.MoveTowards(transform.position, stoneTargetPosition, 
							                                         ( flgMouseEmulate ? emulateMoveStoneMaxStep : moveStoneMaxStep ) * Time.deltaTime);
							if ( stoneTargetPosition == transform.position ) {
								flgNeedMove = false;
							}
						} else {
							flgNeedMove = false;
						}
					}
				} else {
					// With touches blocked, any remaining eased motion stops where the stone is.
					flgNeedMove = false;
				}
			} else {
				flgNeedMove = false;
			}
			
			
			break;
		case 2:
			//onlineMode
			if ( onlineModeScript == null ) {
				return;
			}
			
			// Dragging is allowed only when onlineMode.playerState and networkRoom.type are both
			// Player1 or both Player2, or when input is emulated.
			if ( ( onlineModeScript.GetComponent<onlineMode>().playerState == networkRoom.Side.Player1
			     && unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player1 ) ||
			    ( onlineModeScript.GetComponent<onlineMode>().playerState == networkRoom.Side.Player2
			 	&& unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player2 ) ||
			   	flgMouseEmulate ) {
				
				if ( Time.timeScale >= 1f && !onlineModeScript.GetComponent<onlineMode>().dragOn
					&& GetComponent<SpriteRenderer>().enabled
					&& !GetComponent<Animation>().isPlaying ) {

					if ( transform.childCount >= 2 &&
						(transform.GetChild(0).GetComponent<stoneRotate>().mouseDown 
							|| transform.GetChild(1).GetComponent<stoneRotate>().mouseDown) ) {
						return;
					}

					// Stones tagged as copies keep their parent, because the collision code climbs
					// three parents to reach their TestTower.
					if ( transform.parent != null &&
							tag != "RawCopyStone" &&	tag != "CopyStone" ) {
						transform.parent = null;
					}

					// Input is ignored, and the pending move is cancelled, while
					// onlineMode.currentMenuIndex is 2.
					if ( !blockTouches && onlineModeScript.GetComponent<onlineMode>().currentMenuIndex != 2 ) {
						//mouseUp
						if ( GetMouseButtonUp() && firstTouch ) {
							firstTouch = false;
						}
						
						//mouseDown
						if ( GetMouseButtonDown() && !firstTouch ) {
							stoneBeginPos = transform.position;
							firstTapPos = GetMouseWorldPosition();
							firstTouch = true;
						}
						
						if ( firstTouch ) {
							currentFirstTouchPos = GetMouseWorldPosition();
							stoneCurrentPos.Set(stoneBeginPos.x + currentFirstTouchPos.x - firstTapPos.x,
							                    stoneBeginPos.y + currentFirstTouchPos.y - firstTapPos.y,
							                    transform.position.z);
							
							stoneTargetPosition = stoneCurrentPos;
							flgNeedMove = true;
							
							GetComponent<PolygonCollider2D>().enabled = true;
							GetComponent<Rigidbody2D>().isKinematic = false;
							GetComponent<Rigidbody2D>().velocity.Set(0f, 0f);
							GetComponent<Rigidbody2D>().angularVelocity = 0f;
							GetComponent<Rigidbody2D>().gravityScale = 0f;
							
						}
					} else {
						flgNeedMove = false;
					}

					if ( flgNeedMove ) {
						if ( stoneTargetPosition != transform.position ) {
							transform.position = Vector3.MoveTowards(transform.position, stoneTargetPosition, 
							                                         ( flgMouseEmulate ? emulateMoveStoneMaxStep : moveStoneMaxStep ) * Time.deltaTime);
							if ( stoneTargetPosition == transform.position ) {
								flgNeedMove = false;
							}
						} else {
							flgNeedMove = false;
						}
					}
				} else {
					if ( flgNeedMove ) {
						flgNeedMove = false;
					}
				}
			} else {
				if ( flgNeedMove ) {
					flgNeedMove = false;
				}
			}
			break;
		}

	}

	/// <summary>
	/// Only near-vertical angles change anything. If z is within 15° of 90 or 270, the local
	/// center-of-mass y becomes ±0.2 and x is kept. Examples: z = 80 or 90 gives -0.2; z = 100 or
	/// exactly 270 gives 0.2, since the first test excludes 270. Other angles leave both the body
	/// and the field untouched.
	/// </summary>
	public void PrepareCenterOfMass() {
		Vector2 centerOfMass = GetComponent<Rigidbody2D>().centerOfMass;
		if ( transform.rotation.eulerAngles.z >= 75f && transform.rotation.eulerAngles.z <= 90f ||
			transform.rotation.eulerAngles.z > 270f && transform.rotation.eulerAngles.z <= 285f) {
			centerOfMass.y = -0.2f;
			GetComponent<Rigidbody2D>().centerOfMass = this.centerOfMass = centerOfMass;
		} else {
			if ( transform.rotation.eulerAngles.z > 90f && transform.rotation.eulerAngles.z <= 105f ||
				transform.rotation.eulerAngles.z >= 255f && transform.rotation.eulerAngles.z <= 270f) {
				centerOfMass.y = 0.2f;
				GetComponent<Rigidbody2D>().centerOfMass = this.centerOfMass = centerOfMass;
			}
		}
	}

	private void OnCollisionEnter2D(Collision2D coll) {

		GameObject tools = GameObject.Find("tools");
		GameObject sfx = GameObject.Find("sfx");

		// This local lookup is used below instead of the field.
		GameObject scripts = GameObject.Find("scripts");

		// Any contact cancels an eased move still in progress.
		flgNeedMove = false;

		switch (scripts.GetComponent<gameMode>().mode) {
		case 1:
			//single
			if (collisionFuncEnabled) {
				singleModeScript.GetComponent<singleMode>().makeAllStonesDynamic();
				tag = "Stone";
				// Turning the component off stops Update, so a placed stone can no longer be
				// dragged. Unity still delivers collision callbacks to disabled components, so the
				// ground check below keeps working.
				enabled = collisionFuncEnabled = false;
				transform.parent = null;
				GetComponent<stoneDragTrigger>().enabled = blockTouches = true;
				GetComponent<Rigidbody2D>().gravityScale = 1f;

				PrepareCenterOfMass();

				// Velocity is a struct, so it is copied, zeroed and written back to take effect.
				Vector2 ver = GetComponent<Rigidbody2D>().velocity;
				ver.Set(0f, 0f);
				GetComponent<Rigidbody2D>().velocity = ver;
				GetComponent<Rigidbody2D>().angularVelocity = 0f;
				GetComponent<Animation>().enabled = false;
				singleModeScript.GetComponent<singleMode>().lastStone = this.gameObject;
				GetComponent<Rigidbody2D>().isKinematic = false;
				GetComponent<Rigidbody2D>().WakeUp();

				// The camera is always retargeted to this stone but turned back on only when the
				// stone sets a new maxHeight; stoneBeginner then moves to that height at the
				// camera's x and z.
				SmoothCamera2D scm = cameraMain.GetComponent<SmoothCamera2D>();
				scm.enabled = false;
				scm.objToFollow = gameObject;
				if ( transform.position.y > scm.maxHeight ) {
					scm.enabled = true;
					scm.objToFollow = gameObject;
					scm.maxHeight = transform.position.y;
					Vector3 pos = scm.transform.position;
					pos.Set(pos.x, scm.maxHeight, pos.z);
					scm.stoneBeginner.transform.position = pos;
				}
				
				if (singleModeScript.GetComponent<singleMode>().firstStone == null) {
					singleModeScript.GetComponent<singleMode>().firstStone = this.gameObject;
				}
				// The incremented count is written to both the in-game text and the game-over
				// text.
				singleModeScript.GetComponent<singleMode>().stoneCount++;
				
				Text goText = GameObject.Find("stoneCountGOText").GetComponent<Text>();
				string oneMoreText = "" + singleModeScript.GetComponent<singleMode>().stoneCount;
				GameObject.Find("stoneCountText").GetComponent<Text>().text = oneMoreText;
				goText.text = oneMoreText;

				// Every child object, including the rotate handles checked in Update, is hidden
				// once the stone lands.
				for (int i = 0; i < transform.childCount; i++) {
					transform.GetChild(i).gameObject.SetActive(false);
				}
	
				// Random.Range with ints excludes the upper bound, so the index always falls
				// inside stonePlace when it has entries.
				sfx.GetComponent<AudioSource>().PlayOneShot(sfx.GetComponent<sounds>().stonePlace[Random.Range(0, sfx.GetComponent<sounds>().stonePlace.Length)]);

				singleModeScript.GetComponent<singleMode>().waitToStopStones = true;
			}

			

			// This check runs on every contact, landed or not: touching "ground" freezes the stone
			// and shows the save menu if the server is ready and that menu isn't already shown;
			// otherwise it shows game over.
			if (coll.gameObject.name == "ground" && !singleModeScript.GetComponent<singleMode>().showGOMenu) {
				if ( scripts != null && scripts.GetComponent<ClientWork>().IsReadyToWorkWithServer() &&
						!singleModeScript.GetComponent<singleMode>().showSaveMenu ) {
					GetComponent<Rigidbody2D>().isKinematic = true;
					singleModeScript.GetComponent<singleMode>().ShowSaveMenu(true);
				} else {
					singleModeScript.GetComponent<singleMode>().ShowGameOverMenu();
				}
			}

			break;
		case 2:
			if (collisionFuncEnabled) {
				Debug.Log("Collision !!! " + name);

				int playerID = onlineModeScript.GetComponent<onlineMode>().playerState;
				int playerType = unityNetworkHandler.GetComponent<networkRoom>().type;

				
				// Same side check as in Update, plus stones tagged RawCopyStone, which land
				// whichever side is active.
				if ( ( onlineModeScript.GetComponent<onlineMode>().playerState == networkRoom.Side.Player1
				     && unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player1 ) ||
				    ( onlineModeScript.GetComponent<onlineMode>().playerState == networkRoom.Side.Player2
				 	&& unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player2 ) ||
				   	flgMouseEmulate || tag == "RawCopyStone" ) {

					flgMouseEmulate = false;
					collisionFuncEnabled = false;
					// The chained assignment sets blockTouches, the drag trigger and the collider
					// all to true.
					blockTouches = GetComponent<stoneDragTrigger>().enabled = GetComponent<PolygonCollider2D>().enabled = true;
					PrepareCenterOfMass();
					GetComponent<Rigidbody2D>().isKinematic = false;
					
					if ( tag == "RawCopyStone" ) {
						// A RawCopyStone is looked up as the great-grandchild of a TestTower,
						// which is told about the landing after the stone gets normal gravity and
						// zero velocity.
						TestTower testTower = gameObject.transform.parent.parent.parent.GetComponent<TestTower>();
						if ( testTower != null ) {
							testTower.makeAllStonesDynamic();
							GetComponent<Rigidbody2D>().gravityScale = 1f;
							GetComponent<Rigidbody2D>().velocity = new Vector2(0f, 0f);
							GetComponent<Rigidbody2D>().angularVelocity = 0f;
							testTower.WasCollisionTestStone(gameObject);
						} else {
							Debug.LogError("TestTower is null");
						}
					} else {
						tag = "Stone";
						
						onlineModeScript.GetComponent<onlineMode>().makeAllStonesDynamic();
						
						// The landing pose is stored locally before it is sent, so this client
						// holds the same values it sends.
						GetComponent<stoneNetwork>().correctPos = transform.position;
						GetComponent<stoneNetwork>().correctRot = transform.rotation;
						transform.parent = null;
						
						// Against a bot the correction is applied directly. Otherwise it goes out
						// as a buffered Photon RPC, so players who join later also receive it,
						// carrying position, z angle, mass, center of mass and lastStoneIndexID.
						if ( onlineModeScript.GetComponent<onlineMode>().DoYouPlayWithBot() ) {
							GetComponent<stoneNetwork>().CorrectTransform(transform.position.x,
							                                              transform.position.y,
							                                              transform.rotation.eulerAngles.z,
							                                              GetComponent<Rigidbody2D>().mass,
							                                              GetComponent<Rigidbody2D>().centerOfMass.x,
							                                              GetComponent<Rigidbody2D>().centerOfMass.y,
							                                              onlineModeScript.GetComponent<onlineMode>().lastStoneIndexID);
						} else {
							GetComponent<PhotonView>().RPC("CorrectTransform", PhotonTargets.AllBuffered, transform.position.x,
							                               transform.position.y,
							                               transform.rotation.eulerAngles.z,
							                               GetComponent<Rigidbody2D>().mass,
							                               GetComponent<Rigidbody2D>().centerOfMass.x,
							                               GetComponent<Rigidbody2D>().centerOfMass.y,
							                               onlineModeScript.GetComponent<onlineMode>().lastStoneIndexID);
						}
					}
				}
			}



			// After landing, the tag decides what a ground hit means: CopyStone reports
			// "test_ground" to its TestTower, RawCopyStone ignores it, and any other tag ends the
			// match on "ground".
			if ( tag == "CopyStone" ) {
				if ( coll.gameObject.name == "test_ground" ) {
					TestTower testTower = gameObject.transform.parent.parent.parent.GetComponent<TestTower>();
					if ( testTower != null ) {
						testTower.WasCollisionWithTestGround(gameObject);
					}
				}
			} else if ( tag == "RawCopyStone" ) {
				//Do nothing
			} else {
				if ( coll.gameObject.name == "ground" && !onlineModeScript.GetComponent<onlineMode>().showGOMenu ) {

					utils.sDisableAllAndAnimations(GameObject.Find("waitToStopText"));

					// When playerState and networkRoom.type name different sides, the win menu is
					// shown; in every other case, the lose menu is shown.
					if ( (onlineModeScript.GetComponent<onlineMode>().playerState == networkRoom.Side.Player1
					     		&& unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player2) ||
					    (onlineModeScript.GetComponent<onlineMode>().playerState == networkRoom.Side.Player2
					 			&& unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player1) ) {
						onlineModeScript.GetComponent<onlineMode>().showGameOverMenuWin(false);
					} else {
						onlineModeScript.GetComponent<onlineMode>().showGameOverMenuLose();
					}
				}
			}
			break;
		}
	}
}
