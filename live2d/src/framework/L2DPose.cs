using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace live2d
{
	/// <summary>
	/// The pose file: { "parts_visible": [{ "group": [{ "id", "link": [] }] }] }, the groups of parts
	/// of which one is shown at a time. It is read and kept; nothing in the program runs it.
	/// </summary>
	public class L2DPose
	{
		public List<string[]> Groups { get; private set; }

		public static L2DPose load(char[] buf)
		{
			JsonElement root = JsonDocument.Parse(new string(buf)).RootElement;
			return new L2DPose
			{
				Groups = root.GetProperty("parts_visible").EnumerateArray()
					.Select(g => g.GetProperty("group").EnumerateArray().Select(e => e.GetProperty("id").GetString()).ToArray())
					.ToList()
			};
		}
	}
}
