using UnityEngine;

/// <summary>
/// Plays an object's way out: its colliders off, the "Destroy" trigger of its animator, and the
/// object gone after the delay.
/// </summary>
public class DestroyAnimation : MonoBehaviour
{
	[SerializeField]
	private float delay = 0.5f;

	public void Destroy()
	{
		foreach (Collider2D col in GetComponentsInChildren<Collider2D>())
		{
			col.enabled = false;
		}
		Animator animator = GetComponentInChildren<Animator>();
		if (animator != null)
		{
			animator.SetTrigger("Destroy");
		}
		Object.Destroy(gameObject, delay);
	}
}
