/*
 * At start, shifts every found UIButtonAnimation child sideways by one amount so the active ones'
 * x range is centred on world 0.
 */
using System.Linq;
using UnityEngine;

public class MoveButtonsCenterController : MonoBehaviour {
	// Use this for initialization
	void Start () {
		// UIButtonAnimationを取得する
		var uiButtonArray = this.GetComponentsInChildren<UIButtonAnimation>();

		// 最大値、最小値を計算
		var maxXPosition = float.MinValue;
		var minXPosition = float.MaxValue;
		foreach(var button in uiButtonArray){
			if(button.gameObject.activeSelf){
				maxXPosition = Mathf.Max(maxXPosition, button.gameObject.transform.position.x);
				minXPosition = Mathf.Min(minXPosition, button.gameObject.transform.position.x);
			}
		}

		// 平均を求める
		var deviation = (-1) * (maxXPosition + minXPosition) / 2;

		// Min -100 and max 300 give -100, moving the range to -200..200; with no active buttons
		// the two extremes cancel to 0 and nothing moves.
		if(deviation != 0){
			// 中央へ移動する
			foreach(var button in uiButtonArray){
				button.gameObject.transform.position = new Vector3(button.gameObject.transform.position.x + deviation, button.gameObject.transform.position.y, button.gameObject.transform.position.z);
			}
		}
	}
}
