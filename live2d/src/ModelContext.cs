using System.Collections.Generic;

namespace live2d
{
	/// <summary>
	/// The runtime state of one model: parameter values with their ranges and changed flags, the
	/// deformers and meshes with their contexts, the parts' opacity and the draw order.
	/// </summary>
	internal class ModelContext
	{
		/// <summary>
		/// Up to six parameters may lie between keys at once: 2^6 corners and the end mark.
		/// </summary>
		internal const int PivotTableSize = 65;

		private ALive2DModel model;
		private bool needSetup = true;
		private int initVersion = 0;

		private List<ParamID> paramIds = new List<ParamID>();
		private List<float> paramValues = new List<float>();
		private List<float> paramDefaults = new List<float>();
		private List<float> paramMins = new List<float>();
		private List<float> paramMaxs = new List<float>();
		private List<bool> paramChanged = new List<bool>();

		private List<IBaseData> baseDataList = new List<IBaseData>();
		private List<IBaseContext> baseContextList = new List<IBaseContext>();
		private List<IDrawData> drawDataList = new List<IDrawData>();
		private List<IDrawContext> drawContextList = new List<IDrawContext>();
		private List<int> drawPartsIndex = new List<int>();
		private List<PartsDataID> partsIds = new List<PartsDataID>();
		private List<float> partsOpacity = new List<float>();
		private List<int> drawOrder = new List<int>();

		private short[] pivotTable = new short[PivotTableSize];
		private float[] pivotWeights = new float[PivotTableSize];

		internal ModelContext(ALive2DModel model)
		{
			this.model = model;
		}

		/// <summary>
		/// Builds the runtime state from the stored model. Deformers are ordered so that each
		/// target comes before the deformers that use it.
		/// </summary>
		internal void init()
		{
			ModelImpl impl = model.getModelImpl();
			initVersion++;
			foreach (ParamDefFloat def in impl.getParamDefSet().getParamDefFloatList())
			{
				addParam(def.getParamID(), def.getDefaultValue(), def.getMinValue(), def.getMaxValue());
			}

			List<IBaseData> pending = new List<IBaseData>();
			List<PartsData> parts = impl.getPartsDataList();
			for (int i = 0; i < parts.Count; i++)
			{
				partsIds.Add(parts[i].getPartsDataID());
				partsOpacity.Add(parts[i].isVisible() ? 1f : 0f);
				pending.AddRange(parts[i].getBaseData());
			}
			while (pending.Count > 0)
			{
				int before = pending.Count;
				for (int i = 0; i < pending.Count; i++)
				{
					IBaseData data = pending[i];
					BaseDataID target = data.getTargetBaseDataID();
					if (data.needTransform() && getBaseDataIndex(target) < 0 && pending.Exists(p => p.getBaseDataID() == target))
					{
						continue;
					}
					baseDataList.Add(data);
					baseContextList.Add(data.init(this));
					pending.RemoveAt(i--);
				}
				if (pending.Count == before)
				{
					// Targets that use each other: the rest keep their stored order.
					foreach (IBaseData data in pending)
					{
						baseDataList.Add(data);
						baseContextList.Add(data.init(this));
					}
					pending.Clear();
				}
			}

			for (int i = 0; i < parts.Count; i++)
			{
				foreach (IDrawData data in parts[i].getDrawData())
				{
					drawOrder.Add(drawDataList.Count);
					drawDataList.Add(data);
					drawContextList.Add(data.init(this));
					drawPartsIndex.Add(i);
				}
			}
		}

		/// <summary>
		/// Blends and places every deformer, then every mesh; sorts the meshes by draw order.
		/// </summary>
		internal void update()
		{
			for (int i = 0; i < baseDataList.Count; i++)
			{
				baseDataList[i].setupInterpolate(this, baseContextList[i]);
				baseDataList[i].setupTransform(this, baseContextList[i]);
			}
			for (int i = 0; i < drawDataList.Count; i++)
			{
				drawContextList[i].partsOpacity = partsOpacity[drawPartsIndex[i]];
				drawDataList[i].setupInterpolate(this, drawContextList[i]);
				drawDataList[i].setupTransform(this, drawContextList[i]);
			}
			// A stable sort: meshes of equal draw order keep their stored order.
			List<int> order = new List<int>(drawOrder);
			order.Sort((a, b) =>
			{
				int c = drawDataList[a].getDrawOrder(this, drawContextList[a]).CompareTo(drawDataList[b].getDrawOrder(this, drawContextList[b]));
				return c != 0 ? c : a.CompareTo(b);
			});
			drawOrder = order;
			for (int i = 0; i < paramChanged.Count; i++)
			{
				paramChanged[i] = false;
			}
			needSetup = false;
		}

		internal void draw(DrawParam dp)
		{
			dp.setupDraw();
			foreach (int i in drawOrder)
			{
				if (drawContextList[i].available)
				{
					drawDataList[i].draw(dp, this, drawContextList[i]);
				}
			}
		}

		internal int addParam(ParamID id, float value, float min, float max)
		{
			paramIds.Add(id);
			paramValues.Add(value);
			paramDefaults.Add(value);
			paramMins.Add(min);
			paramMaxs.Add(max);
			paramChanged.Add(true);
			initVersion++;
			return paramIds.Count - 1;
		}

		internal bool requireSetup()
		{
			return needSetup;
		}

		internal int getInitVersion()
		{
			return initVersion;
		}

		/// <summary>
		/// -1 when the model has no such parameter.
		/// </summary>
		internal int getParamIndex(ParamID id)
		{
			return paramIds.IndexOf(id);
		}

		internal float getParamFloat(int index)
		{
			return paramValues[index];
		}

		/// <summary>
		/// The value is clamped to the parameter's range; a new value marks it changed.
		/// </summary>
		internal void setParamFloat(int index, float value)
		{
			if (value < paramMins[index])
			{
				value = paramMins[index];
			}
			if (value > paramMaxs[index])
			{
				value = paramMaxs[index];
			}
			if (paramValues[index] != value)
			{
				paramValues[index] = value;
				paramChanged[index] = true;
			}
		}

		/// <summary>
		/// The value the parameter had when it was added: the model's default.
		/// </summary>
		internal float getParamDefault(int index)
		{
			return paramDefaults[index];
		}

		internal float getParamMin(int index)
		{
			return paramMins[index];
		}

		internal float getParamMax(int index)
		{
			return paramMaxs[index];
		}

		/// <summary>
		/// Whether the parameter changed since the last update.
		/// </summary>
		internal bool isParamChanged(int index)
		{
			return paramChanged[index];
		}

		/// <summary>
		/// The corner table that PivotManager fills.
		/// </summary>
		internal short[] getPivotTable()
		{
			return pivotTable;
		}

		/// <summary>
		/// The interpolation weights that PivotManager fills.
		/// </summary>
		internal float[] getPivotWeights()
		{
			return pivotWeights;
		}

		internal int getBaseDataIndex(BaseDataID id)
		{
			return baseDataList.FindIndex(b => b.getBaseDataID() == id);
		}

		internal IBaseData getBaseData(int index)
		{
			return baseDataList[index];
		}

		internal IBaseContext getBaseContext(int index)
		{
			return baseContextList[index];
		}

		internal int getPartsDataIndex(PartsDataID id)
		{
			return partsIds.IndexOf(id);
		}

		internal void setPartsOpacity(int index, float opacity)
		{
			partsOpacity[index] = opacity;
		}
	}
}
