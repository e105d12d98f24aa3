using UnityEngine;

/// <summary>
/// Turns a view's buttons off while it leaves the screen, and on again.
/// </summary>
public static class UIDisable
{
	public static void DisableUI(GameObject view)
	{
		SetEnabled(view, false);
	}

	public static void EnableUI(GameObject view)
	{
		SetEnabled(view, true);
	}

	private static void SetEnabled(GameObject view, bool enabled)
	{
		foreach (UIButtonAnimation button in view.GetComponentsInChildren<UIButtonAnimation>(true))
		{
			button.isEnabled = enabled;
		}
	}
}
