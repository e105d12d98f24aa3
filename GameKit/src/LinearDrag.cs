/*
 * Each physics step, applies a per-axis drag force equal to minus ForcePerVelocity times the
 * velocity.
 */
using UnityEngine;

[RequireComponent (typeof(Rigidbody2D))]
public class LinearDrag : MonoBehaviour
{
	public Vector2 ForcePerVelocity;
	
	void FixedUpdate ()
	{
		// Apply the force
		rigidbody2D.AddForce (-Vector2.Scale(ForcePerVelocity, rigidbody2D.velocity));
	}
}
