// The host's part of the pointer and of a landing, which the engine stand-in leaves to the host as it
// simulates no physics: a press on an object (the pointer goes to it, the button goes down and the
// object gets OnMouseDown, as the engine sends it to the collider pressed), a move of the pointer to a
// world point, seen through the scene's camera "cameraMain", the release (the button goes up and the
// pressed object gets OnMouseUp), and the stone in play coming down on an object. Program's commands
// press, move, release and land call these, and so do the tests.
using UnityEngine;

public static class HostInput {
	static GameObject pressed;

	/// <summary>The screen point at which the scene's orthographic camera shows that world point.</summary>
	public static Vector3 ScreenPoint(Vector3 world) {
		Camera camera = GameObject.Find("cameraMain").GetComponent<Camera>();
		Vector3 eye = camera.transform.position;
		float width = EngineHost.ScreenWidth, height = EngineHost.ScreenHeight;
		return new Vector3(((world.x - eye.x) / (2f * camera.orthographicSize * width / height) + 0.5f) * width,
			((world.y - eye.y) / (2f * camera.orthographicSize) + 0.5f) * height, 0);
	}

	public static void Press(GameObject target) {
		pressed = target;
		EngineHost.MouseDown(ScreenPoint(target.transform.position));
		EngineHost.SendMessage(target, "OnMouseDown");
	}

	public static void MoveTo(float x, float y) {
		EngineHost.MousePosition = ScreenPoint(new Vector3(x, y, 0));
	}

	public static void Release() {
		EngineHost.MouseUp(EngineHost.MousePosition);
		if (pressed != null) {
			EngineHost.SendMessage(pressed, "OnMouseUp");
		}
		pressed = null;
	}

	/// <summary>
	/// The stone in play (tagged "RawStone") comes straight down on that object and rests on its top
	/// (its sprite's, else its box collider's), gets the collision, and the tower's bodies then sleep.
	/// Returns the stone; null when none is in play.
	/// </summary>
	public static GameObject Land(GameObject on) {
		GameObject stone = GameObject.FindGameObjectWithTag("RawStone");
		if (stone == null) {
			return null;
		}
		Vector3 position = stone.transform.position;
		position.y += Top(on) - stone.GetComponent<SpriteRenderer>().bounds.min.y;
		stone.transform.position = position;
		EngineHost.SendMessage(stone, "OnCollisionEnter2D", EngineHost.Collision(on));
		foreach (GameObject placed in GameObject.FindGameObjectsWithTag("Stone")) {
			placed.GetComponent<Rigidbody2D>().Sleep();
		}
		return stone;
	}

	static float Top(GameObject on) {
		SpriteRenderer sprite = on.GetComponent<SpriteRenderer>();
		if (sprite != null) {
			return sprite.bounds.max.y;
		}
		BoxCollider2D box = on.GetComponent<BoxCollider2D>();
		return on.transform.position.y + (box != null ? box.size.y / 2 : 0);
	}
}
