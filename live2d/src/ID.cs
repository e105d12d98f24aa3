using System.Collections.Generic;

namespace live2d
{
	/// <summary>
	/// Base of the interned identifiers: one instance per string, so ids compare by reference.
	/// </summary>
	public abstract class ID
	{
		protected string id;

		public string toString()
		{
			return id;
		}

		public override string ToString()
		{
			return id;
		}
	}

	/// <summary>
	/// Identifier of a deformer. DST_BASE_ID names the model's own space: a target of that id
	/// needs no transform.
	/// </summary>
	public class BaseDataID : ID
	{
		private static Dictionary<string, BaseDataID> idTable = new Dictionary<string, BaseDataID>();

		private BaseDataID(string id)
		{
			this.id = id;
		}

		public static BaseDataID DST_BASE_ID()
		{
			return getID("DST_BASE");
		}

		public static BaseDataID getID(string tmp_idstr)
		{
			lock (idTable)
			{
				BaseDataID result;
				if (!idTable.TryGetValue(tmp_idstr, out result))
				{
					result = new BaseDataID(tmp_idstr);
					idTable.Add(tmp_idstr, result);
				}
				return result;
			}
		}
	}

	/// <summary>
	/// Identifier of a mesh.
	/// </summary>
	public class DrawDataID : ID
	{
		private static Dictionary<string, DrawDataID> idTable = new Dictionary<string, DrawDataID>();

		private DrawDataID(string id)
		{
			this.id = id;
		}

		public static DrawDataID getID(string tmp_idstr)
		{
			lock (idTable)
			{
				DrawDataID result;
				if (!idTable.TryGetValue(tmp_idstr, out result))
				{
					result = new DrawDataID(tmp_idstr);
					idTable.Add(tmp_idstr, result);
				}
				return result;
			}
		}
	}
}
