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
