using UnityEngine;

public class panelAdjust : MonoBehaviour
{

	public GameObject upper = null;
	public GameObject lower = null;
	
	private Vector3 pos;
	
	void Start () 
	{
	}

	void Update () 
	{
		pos = transform.position;
		// Y is set to the midpoint of the two anchors; with upper at 10 and lower at 2 this gives 6.
		pos.y = (upper.transform.position.y + lower.transform.position.y)/2.0f;
		transform.position = pos;
	}
}
