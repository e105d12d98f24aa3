namespace GameKit {
using UnityEngine;

public static class GameObjectUtil {
	/// <summary>
	/// An instance of the prefab under the parent, at the prefab's own local place.
	/// </summary>
	public static GameObject CreateGameObject(GameObject prefab, GameObject parent) {
		GameObject obj = (GameObject)Object.Instantiate(prefab);
		obj.transform.parent = parent.transform;
		obj.transform.localPosition = prefab.transform.localPosition;
		obj.transform.localRotation = prefab.transform.localRotation;
		obj.transform.localScale = prefab.transform.localScale;
		return obj;
	}
}
}
