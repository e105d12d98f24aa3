namespace live2d{
	//====================================================================
	// class Pivot
	//====================================================================
	internal partial class PivotEntry : ISerializableV2 
	{
		/// <summary>
		/// Same sentinel as the cached index: -2 means "not looked up yet".
		/// </summary>
		internal const int NoIndex = -2;

		internal PivotEntry()
		{
		}

		/// <summary>
		/// Reads in stored order: parameter ID, key count, then the key values.
		/// </summary>
		public void readV2(BReader br) 
		{
			paramId = (ParamID)br.readObject();
			keyCount = br.readInt();
			keyValues = (float[])br.readObject();
		}

		/// <summary>
		/// The cached index is valid only for the version it was stored with. Any other version
		/// yields NoIndex and forces a fresh lookup.
		/// </summary>
		internal int GetCachedParamIndex(int version) 
		{
			if (cachedVersion != version ) 
			{
				cachedParamIndex = NoIndex;
			}
			return cachedParamIndex;
		}
		internal void SetCachedParamIndex(int index, int version) 
		{
			cachedParamIndex = index;cachedVersion = version;
		}

		// キーフォームの数
		internal int GetKeyCount() {
			return keyCount;
		}
		// キーフォームの値
		internal float[] GetKeys() {
			return keyValues;
		}

		internal int GetPivotIndex() {
			return pivotIndex;
		}
		internal void SetPivotIndex(int index) {
			pivotIndex = index;
		}

		internal float GetInterpWeight() {
			return interpWeight;
		}
		internal void SetInterpWeight(float weight) {
			interpWeight = weight;
		}
				
		private int keyCount; 	// キーフォーム数
		private ParamID paramId;		// パラメタID
		private float[] keyValues;		// キーフォームの値

		private int cachedParamIndex = NoIndex;	// temporary parameter index
		private int cachedVersion = -1;	// temporary version number

		private int pivotIndex = 0;
		private float interpWeight = 0;
	};
}
