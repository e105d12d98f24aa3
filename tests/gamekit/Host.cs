using System;
using System.Collections;
using System.Reflection;
using GameKit;
using UnityEngine;

namespace Tests
{
	/// <summary>What the tests do of the engine's part: a fresh engine, objects built as a scene
	/// file would make them (fields set before Awake), and clicks.</summary>
	public static class Host
	{
		public static void Reset()
		{
			Engine.Reset();
			((IDictionary)typeof(ServiceUtil).GetField("cache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
			typeof(GameData.Data).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "gamekit-tests-" + Guid.NewGuid().ToString("N"));
			System.IO.Directory.CreateDirectory(folder);
			Engine.SetPersistentDataPath(folder);
		}

		/// <summary>An object made inactive, set up, then activated: its components wake with their fields set.</summary>
		public static GameObject Build(string name, Action<GameObject> setup, Transform parent = null)
		{
			var go = new GameObject(name);
			go.SetActive(false);
			if (parent != null) go.transform.parent = parent;
			setup(go);
			go.SetActive(true);
			return go;
		}

		public static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
		{
			var c = go.AddComponent<T>();
			foreach (var (field, value) in fields) Engine.Set(c, field, value);
			return c;
		}

		public static GameObject Child(GameObject parent, string name)
		{
			var go = new GameObject(name);
			go.transform.parent = parent.transform;
			return go;
		}
	}
}
