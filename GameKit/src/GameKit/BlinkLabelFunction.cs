/*
 * Blinks a UILabel: Awake saves its text and adds a CallBackPerInterval whose tick toggles the
 * label; StartAnimating sets the period and enables ticking, StopAnimating pauses it.
 */
namespace GameKit {
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class BlinkLabelFunction : MonoBehaviour {
	private CallBackPerInterval callbackPerInterval;
	private UILabel label;
	private string text;
	
	private void Awake () {
		if (label == null) {
			label = GetComponent<UILabel>();
		}
		text = label.text;
		callbackPerInterval = gameObject.AddComponent<CallBackPerInterval>();
		callbackPerInterval.Callback = doPerInterval;
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	/// <summary>
	/// An empty label gets the saved text back and any other text is cleared, so stopping can leave
	/// the label blank.
	/// </summary>
	public void doPerInterval () {
		if (string.IsNullOrEmpty(label.text)) {
			label.text = text;
		}else{
			label.text = string.Empty;
		}
	}
	
	public void StartAnimating(float interval) {
		callbackPerInterval.Interval = interval;
		callbackPerInterval.Doing = true;
	}
	public void StopAnimating() {
		callbackPerInterval.Doing = false;
	}
}
}
