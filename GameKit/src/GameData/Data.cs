namespace GameData {
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

/// <summary>
/// The saved game: "highscores" and "achievements" (a List&lt;int&gt; of the 16 stages each) and
/// "unlockedStage" (from 1), kept in a file of the persistent-data folder. Made and loaded on
/// first use.
/// </summary>
public class Data {
	public const int StageCount = 16;
	private static Data instance;
	private Dictionary<string, object> values = new Dictionary<string, object>();

	public static Data Instance {
		get {
			if (instance == null) {
				instance = new Data();
				instance.Load();
			}
			return instance;
		}
	}

	public bool IsLoaded { get; private set; }

	private static string FilePath {
		get { return Path.Combine(Application.persistentDataPath, "gamedata.json"); }
	}

	public object Get(string key) {
		return values[key];
	}

	public T Get<T>(string key) {
		return (T)values[key];
	}

	public void Set(string key, object value) {
		values[key] = value;
	}

	public void Save() {
		File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
	}

	private void Load() {
		values["highscores"] = new List<int>(new int[StageCount]);
		values["achievements"] = new List<int>(new int[StageCount]);
		values["unlockedStage"] = 1;
		if (File.Exists(FilePath)) {
			foreach (JsonProperty p in JsonDocument.Parse(File.ReadAllText(FilePath)).RootElement.EnumerateObject()) {
				values[p.Name] = p.Value.ValueKind == JsonValueKind.Array
					? (object)p.Value.EnumerateArray().Select(e => e.GetInt32()).ToList()
					: p.Value.GetInt32();
			}
		}
		IsLoaded = true;
	}
}
}
