/*
 * Declares an empty behaviour, usable only as a marker component.
 */
using UnityEngine;

public class lineFinish : MonoBehaviour
{

}
