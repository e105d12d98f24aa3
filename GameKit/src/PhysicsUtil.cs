using UnityEngine;

public static class PhysicsUtil
{
	/// <summary>Whether the other object moves toward this one, by its velocity relative to it.</summary>
	public static bool isApproaching(GameObject self, GameObject other)
	{
		Vector2 toSelf = self.transform.position - other.transform.position;
		Vector2 velocity = other.rigidbody2D != null ? other.rigidbody2D.velocity : Vector2.zero;
		if (self.rigidbody2D != null)
		{
			velocity = velocity - self.rigidbody2D.velocity;
		}
		return Vector2.Dot(toSelf, velocity) > 0f;
	}
}
