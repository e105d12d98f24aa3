/*
 * Each physics step, applies drag proportional to velocity, with separate per-axis coefficients
 * for positive velocity and for zero or negative velocity. For example, y velocity -5 with
 * ForcePerNegativeVelocity.y 2 gives drag -10, which becomes an upward force of 10.
 */
using UnityEngine;

[RequireComponent (typeof(Rigidbody2D))]
public class DoubleLinearDrag : MonoBehaviour
{
	public Vector2 ForcePerPositiveVelocity;
	public Vector2 ForcePerNegativeVelocity;
	
	void FixedUpdate ()
	{
		// Calculate the force
		Vector2 drag = new Vector2();

		// Zero velocity uses the negative coefficient, but the product is zero anyway.
		if (rigidbody2D.velocity.x > 0)
			drag.x = (rigidbody2D.velocity.x * ForcePerPositiveVelocity.x);
		else
			drag.x = (rigidbody2D.velocity.x * ForcePerNegativeVelocity.x);

		if (rigidbody2D.velocity.y > 0)
			drag.y = (rigidbody2D.velocity.y * ForcePerPositiveVelocity.y);
		else
			drag.y = (rigidbody2D.velocity.y * ForcePerNegativeVelocity.y);
		
		// Apply the force
		rigidbody2D.AddForce (-drag);
		
	}
}
