/*
 * Holds the prefab PlayerController spawns in the player's hands when picking this object up.
 */
using UnityEngine;
using GameKit;

public class CarryObjectController : MonoBehaviour
{
	public GameObject CarrinyObjectPrefab;
}
