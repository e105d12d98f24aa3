/*
 * Shows the serialized camera's object while this component is enabled, hides it otherwise.
 */
using UnityEngine;

public class LinkCamera : MonoBehaviour {
	//カメラ
	[SerializeField]
	private Camera camera;

	void OnEnable () {
		camera.gameObject.SetActive (true);
	}
	void OnDisable () {
		camera.gameObject.SetActive (false);
	}
}
