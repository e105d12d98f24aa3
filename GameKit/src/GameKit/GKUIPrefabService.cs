namespace GameKit {
using UnityEngine;
using System.Collections.Generic;

public class GKUIPrefabService : Service {
	public List<GameObject> GKUIPrefabs;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Returns the first prefab whose name matches exactly, or null when none does.
	/// </summary>
	public GameObject GKUIPrefab (string name) {
		foreach (GameObject obj in GKUIPrefabs) {
			if (obj.name.Equals(name)) {
				return obj;
			}
		}
		
		return null;
	}
}
}
