using UnityEngine;

/// <summary>
/// Hands a stone pulled out of the chooser strip to the game mode; setFirstTouch tells that the
/// player's finger is already on it.
/// </summary>
public delegate bool CallBackSetStone(GameObject stone, bool setFirstTouch);
