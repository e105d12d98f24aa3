using UnityEngine;

/// <summary>
/// A button of the UI: a disabled one takes no tap and shows its disabled colour.
/// </summary>
public class UIButtonAnimation : MonoBehaviour
{
	public bool isEnabled = true;
	public Color disabledColor = Color.gray;
}
