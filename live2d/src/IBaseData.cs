namespace live2d
{
	/// <summary>
	/// A deformer: it reads its id and its target's id, makes its runtime context, blends its
	/// keyed shape from the parameters (setupInterpolate), places itself in its target's space
	/// (setupTransform) and maps points through itself (transformPoints).
	/// </summary>
	internal abstract class IBaseData : ISerializableV2
	{
		protected BaseDataID baseDataId;
		protected BaseDataID targetBaseId;

		public virtual void readV2(BReader br)
		{
			baseDataId = (BaseDataID)br.readObject();
			targetBaseId = (BaseDataID)br.readObject();
		}

		public BaseDataID getBaseDataID()
		{
			return baseDataId;
		}

		public BaseDataID getTargetBaseDataID()
		{
			return targetBaseId;
		}

		public bool needTransform()
		{
			return (targetBaseId != null && targetBaseId != BaseDataID.DST_BASE_ID());
		}

		public abstract int getType();

		public abstract IBaseContext init(ModelContext mdc);

		public abstract void setupInterpolate(ModelContext mdc, IBaseContext _data);

		public abstract void setupTransform(ModelContext mdc, IBaseContext _data);

		public abstract void transformPoints(ModelContext mdc, IBaseContext _data, float[] src, float[] dst, int numPoint, int pt_offset, int pt_step);
	}

	/// <summary>
	/// Runtime state of one deformer in one model.
	/// </summary>
	internal class IBaseContext
	{
		private IBaseData srcPtr;
		private bool outsideParam;
		private bool available = true;

		internal IBaseContext(IBaseData src)
		{
			srcPtr = src;
		}

		public IBaseData getSrcPtr()
		{
			return srcPtr;
		}

		public void setOutsideParam(bool outside)
		{
			outsideParam = outside;
		}

		public bool isOutsideParam()
		{
			return outsideParam;
		}

		public void setAvailable(bool value)
		{
			available = value;
		}

		public bool isAvailable()
		{
			return available;
		}
	}
}
