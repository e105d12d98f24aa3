using System.Collections.Generic;

namespace live2d
{
	/// <summary>
	/// The model as stored: its parameter definitions, its parts and its canvas size.
	/// </summary>
	internal class ModelImpl : ISerializableV2
	{
		private ParamDefSet paramDefSet;
		private List<PartsData> partsDataList;
		private int canvasWidth;
		private int canvasHeight;

		public void readV2(BReader br)
		{
			paramDefSet = (ParamDefSet)br.readObject();
			List<object> list = (List<object>)br.readObject();
			partsDataList = new List<PartsData>(list.Count);
			for (int i = 0; i < list.Count; i++)
			{
				partsDataList.Add((PartsData)list[i]);
			}
			canvasWidth = br.readInt();
			canvasHeight = br.readInt();
		}

		public ParamDefSet getParamDefSet()
		{
			return paramDefSet;
		}

		public List<PartsData> getPartsDataList()
		{
			return partsDataList;
		}

		public int getCanvasWidth()
		{
			return canvasWidth;
		}

		public int getCanvasHeight()
		{
			return canvasHeight;
		}
	}

	/// <summary>
	/// A part: its id, whether it starts visible, and the deformers and meshes it holds.
	/// </summary>
	internal class PartsData : ISerializableV2
	{
		private PartsDataID partsDataId;
		private bool visible;
		private List<IBaseData> baseDataList;
		private List<IDrawData> drawDataList;

		public void readV2(BReader br)
		{
			partsDataId = (PartsDataID)br.readObject();
			visible = br.readInt() != 0;
			List<object> bases = (List<object>)br.readObject();
			baseDataList = new List<IBaseData>(bases.Count);
			for (int i = 0; i < bases.Count; i++)
			{
				baseDataList.Add((IBaseData)bases[i]);
			}
			List<object> draws = (List<object>)br.readObject();
			drawDataList = new List<IDrawData>(draws.Count);
			for (int i = 0; i < draws.Count; i++)
			{
				drawDataList.Add((IDrawData)draws[i]);
			}
		}

		public PartsDataID getPartsDataID()
		{
			return partsDataId;
		}

		public bool isVisible()
		{
			return visible;
		}

		public List<IBaseData> getBaseData()
		{
			return baseDataList;
		}

		public List<IDrawData> getDrawData()
		{
			return drawDataList;
		}
	}

	/// <summary>
	/// A part of an avatar that stands in for a model's part: stored as a part is.
	/// </summary>
	internal class AvatarPartsItem : PartsData
	{
	}
}
