/*
 * Gives GameObject a GetActive() method that returns its own activeSelf flag, whatever its parents
 * are.
 */
using UnityEngine;

public static class GameObjectExtensions {
	public static bool GetActive(this GameObject go) {
		return go.activeSelf;
	}
}
