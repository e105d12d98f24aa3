// Stand-in for the NGUI add-on's widgets: plain components that keep what the code sets on them.
using UnityEngine;

public class UILabel : MonoBehaviour
{
	public string text = "";
}

public class UIRoot : MonoBehaviour
{
}

public class UIPanel : MonoBehaviour
{
	public float alpha = 1f;
}

/// <summary>A disabled button takes no tap and shows its disabled colour.</summary>
public class UIButton : MonoBehaviour
{
	public bool isEnabled = true;
	public Color disabledColor;
}
