/*
 * Holds the prefab PlayerController spawns back into the stage when throwing this carried object.
 */
using UnityEngine;
using GameKit;

public class CarryingObjectController : MonoBehaviour
{
	public GameObject CarryObjectPrefab;
}
