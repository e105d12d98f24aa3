/*
 * Drives a chasing ghost. During play, FixedUpdate pushes it right whenever the player is to its
 * right, and Update removes it one second after it drops below y = 0, or at once if it trails the
 * player by more than 16 units. Once the battle is cleared, it sets the StageClear trigger.
 */
using UnityEngine;
using GameKit;

public class GhostController : MonoBehaviour
{
	[SerializeField]
	private float force;

	Animator mAnimator;

	void Start () {
		mAnimator = GetComponentInChildren<Animator>();
	}

	void FixedUpdate()
	{
		switch (BattleController.Instance.State) {
		case BattleController.StateType.Play: 
			if (PlayerController.Instance != null) {
				if (PlayerController.Instance.transform.position.x > this.transform.position.x) {
					rigidbody2D.AddForce (new Vector2 (force, 0));
				}
			}
			break;
		case BattleController.StateType.Clear: 
			// This runs on every physics step while the state is Clear, not just once.
			mAnimator.SetTrigger("StageClear");
			break;
		default:
			break;
		}
	}

	// Update is called once per frame
	void Update () {
		if (BattleController.Instance.State == BattleController.StateType.Play) {
			if (this.transform.position.y < 0) {
				Destroy (this.gameObject, 1.0f);
			}
			if (PlayerController.Instance != null) {
				if (PlayerController.Instance.transform.position.x - this.transform.position.x > 16) {
					Destroy(this.gameObject);
				}
			}
		}
	}
}
