/*
 * Reads a serialized list of float parameter definitions and exposes it as a typed list.
 */
using System.Collections.Generic;

namespace live2d
{
    public class ParamDefSet : ISerializableV2
	{
		private List<ParamDefFloat> paramDefFloatList;

		public ParamDefSet()
		{
		}

		public List<ParamDefFloat> getParamDefFloatList()
		{
			return paramDefFloatList;
		}

		/// <summary>
		/// Expects the next object in the stream to be a list. Each element is cast to
		/// ParamDefFloat in order, replacing any list read before.
		/// </summary>
		public void readV2(BReader br)
		{
			List<object> list = br.readObject() as List<object>;
			paramDefFloatList = new List<ParamDefFloat>(list.Count);
			for (int i = 0; i < list.Count; i++)
			{
				ParamDefFloat item = (ParamDefFloat)list[i];
				paramDefFloatList.Add(item);
			}
		}
	}
}
