/*
 * Reads a model's setting from its JSON text once, keeps the parsed root, and answers every getter
 * by looking its keys up again on each call. Small helpers turn a missing key into an empty array,
 * null, 0 or a scale of 1, so most getters cope with an absent entry. pair and pairs put a plain
 * key and its "s_" bundle twin into one dictionary. The motion-group getters and the init value
 * getters use GetProperty instead, so the entry they read must exist.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace live2d
{
	/// <summary>
	/// A model setting read from its JSON file:
	/// { "model", "textures": [], "physics", "pose", "expressions": [{ "name", "file" }],
	///   "layout": { name: value }, "hit_areas": [{ "id", "name" }], "init_params": [{ "id", "value" }],
	///   "init_parts_visibles": [{ "id", "value" }], "sounds": [{ "name", "file" }],
	///   "motion_files": [{ "name", "file" }], "motions": { group: [{ "name", "sound", "fade_in", "fade_out" }] },
	///   "scale" }, and the bundle's entries "s_a_url", "s_model", "s_textures", "s_physics",
	///   "s_pose", "s_sounds", "s_motion_files" in the same forms.
	/// </summary>
	public class ModelSettingJson : ModelSetting
	{
		/// <summary>
		/// The root is kept for the life of the object; no getter caches what it reads.
		/// </summary>
		private JsonElement root;

		public ModelSettingJson(string json)
		{
			root = JsonDocument.Parse(json).RootElement;
		}

		private JsonElement[] array(string key)
		{
			JsonElement e;
			// A missing key gives an empty array, so the count getters return 0. A present value
			// that is not a JSON array makes EnumerateArray throw InvalidOperationException.
			return root.TryGetProperty(key, out e) ? e.EnumerateArray().ToArray() : new JsonElement[0];
		}

		private string text(string key)
		{
			JsonElement e;
			// A missing key gives null, and so does a JSON null value.
			return root.TryGetProperty(key, out e) ? e.GetString() : null;
		}

		private static string text(JsonElement e, string key)
		{
			JsonElement v;
			return e.TryGetProperty(key, out v) ? v.GetString() : null;
		}

		private static int number(JsonElement e, string key)
		{
			JsonElement v;
			// A missing fade_in or fade_out reads as 0.
			return e.TryGetProperty(key, out v) ? v.GetInt32() : 0;
		}

		/// <summary>
		/// The values of one field of each entry of a list; null when there is no list.
		/// </summary>
		private string[] column(string key, string field)
		{
			// Unlike array, this tells an absent list (null) apart from an empty one (empty
			// array). An entry without the field puts a null in its place, so the result stays
			// index-aligned with the list.
			return root.TryGetProperty(key, out _) ? array(key).Select(e => text(e, field)).ToArray() : null;
		}

		private string[] strings(string key)
		{
			return root.TryGetProperty(key, out _) ? array(key).Select(e => e.GetString()).ToArray() : null;
		}

		private Dictionary<string, string> pair(string key)
		{
			// For example, with only "model": "a.moc" present this gives { "model": "a.moc",
			// "s_model": null }.
			return new Dictionary<string, string> { { key, text(key) }, { "s_" + key, text("s_" + key) } };
		}

		private Dictionary<string, string[]> pairs(string key, string jsonKey, string field)
		{
			// The dictionary keys can differ from the JSON keys. pairs("motionfiles",
			// "motion_files", "name") reads "motion_files" and "s_motion_files" but returns them
			// under "motionfiles" and "s_motionfiles".
			return new Dictionary<string, string[]> { { key, column(jsonKey, field) }, { "s_" + key, column("s_" + jsonKey, field) } };
		}

		public Dictionary<string, string> getAssetBundleURL()
		{
			return new Dictionary<string, string> { { "s_a_url", text("s_a_url") } };
		}

		public Dictionary<string, string> getModelFile()
		{
			return pair("model");
		}

		public float getScale()
		{
			JsonElement e;
			// Without a "scale" entry the model keeps its size, 1.
			return root.TryGetProperty("scale", out e) ? e.GetSingle() : 1f;
		}

		public Dictionary<string, string[]> getTextureFiles()
		{
			return new Dictionary<string, string[]> { { "textures", strings("textures") }, { "s_textures", strings("s_textures") } };
		}

		public Dictionary<string, string> getPhysicsFile()
		{
			return pair("physics");
		}

		public Dictionary<string, string> getPoseFile()
		{
			return pair("pose");
		}

		public string[] getExpressionNames()
		{
			// An absent list gives an empty array here, not null. Names and files come from the
			// same entries in the same order, so they pair up by index.
			return array("expressions").Select(e => text(e, "name")).ToArray();
		}

		public string[] getExpressionFiles()
		{
			return array("expressions").Select(e => text(e, "file")).ToArray();
		}

		public void getLayout(Dictionary<string, float> layout)
		{
			JsonElement e;
			if (root.TryGetProperty("layout", out e))
			{
				foreach (JsonProperty p in e.EnumerateObject())
				{
					// Writes into the caller's dictionary: keys found in "layout" overwrite
					// existing values, and other keys are left as they are.
					layout[p.Name] = p.Value.GetSingle();
				}
			}
		}

		public int getHitAreasNum()
		{
			return array("hit_areas").Length;
		}

		public string getHitAreaID(int index)
		{
			// The list is rebuilt on each call. An index outside 0..getHitAreasNum()-1 throws
			// IndexOutOfRangeException.
			return text(array("hit_areas")[index], "id");
		}

		public string getHitAreaName(int index)
		{
			return text(array("hit_areas")[index], "name");
		}

		public int getInitParamNum()
		{
			return array("init_params").Length;
		}

		public string getInitParamID(int index)
		{
			return text(array("init_params")[index], "id");
		}

		public float getInitParamValue(int index)
		{
			// Each init_params entry must have "value"; GetProperty throws KeyNotFoundException
			// otherwise.
			return array("init_params")[index].GetProperty("value").GetSingle();
		}

		public int getInitPartsVisibleNum()
		{
			return array("init_parts_visibles").Length;
		}

		public string getInitPartsVisibleID(int index)
		{
			return text(array("init_parts_visibles")[index], "id");
		}

		public float getInitPartsVisibleValue(int index)
		{
			return array("init_parts_visibles")[index].GetProperty("value").GetSingle();
		}

		public Dictionary<string, string[]> getSoundNames()
		{
			return pairs("sounds", "sounds", "name");
		}

		public Dictionary<string, string[]> getSoundFiles()
		{
			return pairs("sounds", "sounds", "file");
		}

		public Dictionary<string, string[]> getMotionNames()
		{
			return pairs("motionfiles", "motion_files", "name");
		}

		public Dictionary<string, string[]> getMotionFiles()
		{
			return pairs("motionfiles", "motion_files", "file");
		}

		private JsonElement[] group(string groupName)
		{
			// Throws KeyNotFoundException when "motions" or the named group is absent, so group
			// names should come from getMotionGroupNames.
			return root.GetProperty("motions").GetProperty(groupName).EnumerateArray().ToArray();
		}

		public string[] getMotionGroupNames()
		{
			JsonElement e;
			// Gives the groups in the order they appear in the object, and an empty array when
			// there is no "motions" entry.
			return root.TryGetProperty("motions", out e) ? e.EnumerateObject().Select(p => p.Name).ToArray() : new string[0];
		}

		public string[] getMotionFiles(string groupName)
		{
			// Reads each entry's "name" field, which this setting uses as the motion's file.
			return group(groupName).Select(e => text(e, "name")).ToArray();
		}

		public string getMotionSound(string groupName, int index)
		{
			return text(group(groupName)[index], "sound");
		}

		public int getMotionFadeIn(string groupName, int index)
		{
			return number(group(groupName)[index], "fade_in");
		}

		public int getMotionFadeOut(string groupName, int index)
		{
			return number(group(groupName)[index], "fade_out");
		}
	}
}
