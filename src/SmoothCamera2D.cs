using UnityEngine;

public class SmoothCamera2D : MonoBehaviour {
	public Vector3 position;
	public float dampTime;
	public GameObject objToFollow;
	public Transform stoneBeginner;
	
	private Vector3 velocity ;
	internal Vector3 offset;
	internal float maxHeight, beginHeight;	

	public GameObject[] moveObjAccordingly;
	public float[] moveObjSpeed;
	
	private Vector2[] beginPositions = null;
	
	private Vector3 currentPos = new Vector3();	
	int i, j;

	void Awake ()
	{
		velocity = Vector3.zero;
		offset = new Vector3(0, 0.4f, 0);
		position.Set (0, 0, 0);
		beginHeight = this.transform.position.y;
	}

	/// <summary>
	/// moveObjSpeed must be at least as long as moveObjAccordingly, since both are indexed
	/// together.
	/// </summary>
	private void InitBeginPositions() {
		if (beginPositions == null)
		{
			beginPositions = new Vector2[moveObjAccordingly.Length];
			for (i = 0; i < beginPositions.Length; i ++)
			{
				beginPositions[i] = moveObjAccordingly[i].transform.position;
			}
		}
	}

	// Use this for initialization
	void Start () 
	{
		InitBeginPositions();
	}

	public void Enable() {
		enabled = true;
	}

	/* function which returns the ratio of the local scale of GameObject obj to the
	 * size of its sprite's bounds.
	 */
	Vector2 GetDimensionInPX(GameObject obj) {
		Vector2 vect;
		vect.x = obj.transform.localScale.x / obj.GetComponent<SpriteRenderer>().sprite.bounds.size.x;
		vect.y = obj.transform.localScale.y / obj.GetComponent<SpriteRenderer>().sprite.bounds.size.y;
		return vect;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// The offset is a viewport point, so the target ends up 40% up the screen rather than
		// centred; point is how far the camera must move to put it there.
		Vector3 point = (objToFollow != null ? objToFollow.transform.position : position) - GetComponent<Camera>().ViewportToWorldPoint(offset);
		Vector3 destination = transform.position + point;
		Vector3 newPosition = Vector3.SmoothDamp (transform.position, destination, ref velocity, dampTime);
		// The camera only tracks vertically; x is pinned to 0 and z is kept so the camera stays in
		// front of the scene.
		newPosition.x = 0;
		newPosition.z = transform.position.z;
		
		/* camera position condition:
		 * -if position.x, position.y and position.z are all not equal to 0, 
		 * -or if objToFollow is not equal to null
		 * The camera never moves below its starting height.
		 */
		if ((position.x != 0 && position.y != 0 && position.z != 0) || ((objToFollow != null) )) 
		{
			if ( newPosition.y >= beginHeight) 
			{
				transform.position = newPosition; 
			}
			else
			{
				// Once the damped move would dip below the start height the target is dropped, so
				// the camera stops following until a new objToFollow is assigned.
				objToFollow = null;
			}
		}	
		
		moveObjects();
	}
		
	/* method: moveObjects, which is used to move all objects which should be moved according to the
	 * camera's movement. Each object is shifted by the camera's height scaled by its moveObjSpeed.
	 */
	public void moveObjects() 
	{
		/* if beginPositions is equal to null, initialize it with the method InitBeginPositions()*/
		if (beginPositions == null)
		{
			InitBeginPositions();
		}
		for (i = 0; i < moveObjAccordingly.Length; i ++)
		{
			// A layer with speed 1 stays at its start height, speed 0 moves with the camera; e.g.
			// camera at y 10, speed 0.5, start y 2 gives y 7.
			currentPos.Set(beginPositions[i].x, beginPositions[i].y + transform.position.y - transform.position.y * moveObjSpeed[i], moveObjAccordingly[i].transform.position.z);
			moveObjAccordingly[i].transform.position = currentPos;
		}

	}

}
