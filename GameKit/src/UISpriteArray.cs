using UnityEngine;

/// <summary>
/// A row of sprites: child i is shown when bit i is set.
/// </summary>
public class UISpriteArray : MonoBehaviour
{
	public void SetActive(int bits)
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).gameObject.SetActive((bits & (1 << i)) != 0);
		}
	}
}
