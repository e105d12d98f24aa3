using UnityEngine;

public static class InputInterface
{
	/// <summary>Whether the screen was touched (or clicked) this frame.</summary>
	public static bool isClick()
	{
		return Input.GetMouseButtonDown(0);
	}
}
