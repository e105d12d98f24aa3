namespace GameKit {
using UnityEngine;
using System;

public class CallBackPerInterval : MonoBehaviour {
	public Action Callback;
	public float Interval = 0.2f;
	public bool Doing = false;
	/// <summary>
	/// Kept while Doing is false, so a resumed timer fires early.
	/// </summary>
	private float tmpTime;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (Doing == true && Callback != null) {
			tmpTime += Time.deltaTime;
			if (tmpTime >= Interval) {
				Callback();
				// The reset drops any overshoot, so each period lasts at least Interval and ends
				// on a frame boundary.
				tmpTime = 0f;
			}
		}
	}
}
}
