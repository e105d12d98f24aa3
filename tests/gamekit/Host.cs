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
	}
}
