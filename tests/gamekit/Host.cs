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

	/// <summary>For the length of a test, a device whose locale writes decimals with a comma.</summary>
	public sealed class CommaLocale : IDisposable
	{
		readonly System.Globalization.CultureInfo old = System.Globalization.CultureInfo.CurrentCulture;
		public CommaLocale() { System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE"); }
		public void Dispose() { System.Globalization.CultureInfo.CurrentCulture = old; }
	}
}
