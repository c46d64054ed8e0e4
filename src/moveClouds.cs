/*
 * Scrolls this object left by speed local units each frame, and jumps it back to beginPos.x once x
 * drops below endPos.x.
 */
using UnityEngine;

public class moveClouds : MonoBehaviour {
	public Vector2 beginPos, endPos;
	public float speed;
	Vector3 pos;

	void Start () {
		pos = transform.localPosition;
	}

	void Update () {
		pos.Set(pos.x - speed, pos.y, pos.z);
		transform.localPosition = pos;
		if (pos.x < endPos.x)
			pos.x = beginPos.x;
	}
}
