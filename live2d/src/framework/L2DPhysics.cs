using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace live2d
{
	/// <summary>
	/// The physics file: { "physics_hair": [{ "src": [{ "id", ... }], "targets": [{ "id", ... }] }] },
	/// each entry the parameters it reads and the ones it moves. It is read and kept; nothing in
	/// the program runs it.
	/// </summary>
	public class L2DPhysics
	{
		public List<string[]> Sources { get; private set; }
		public List<string[]> Targets { get; private set; }

		public static L2DPhysics load(char[] buf)
		{
			JsonElement root = JsonDocument.Parse(new string(buf)).RootElement;
			L2DPhysics physics = new L2DPhysics { Sources = new List<string[]>(), Targets = new List<string[]>() };
			foreach (JsonElement hair in root.GetProperty("physics_hair").EnumerateArray())
			{
				physics.Sources.Add(hair.GetProperty("src").EnumerateArray().Select(e => e.GetProperty("id").GetString()).ToArray());
				physics.Targets.Add(hair.GetProperty("targets").EnumerateArray().Select(e => e.GetProperty("id").GetString()).ToArray());
			}
			return physics;
		}
	}
}
