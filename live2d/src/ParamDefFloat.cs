/*
 * Holds one float parameter's minimum, maximum and default value together with its ParamID, as
 * read from a serialized stream.
 */
namespace live2d
{
    public class ParamDefFloat : ISerializableV2
	{
		private float minValue;
		private float maxValue;
		private float defaultValue;
		private ParamID paramId;

		public ParamDefFloat()
		{
		}

		public void readV2(BReader br)
		{
            // The reads must follow the stream's layout: three floats in the order minimum,
            // maximum, default, then the ID object.
            this.minValue = br.readFloat();
            this.maxValue = br.readFloat();
            this.defaultValue = br.readFloat();
            this.paramId = (ParamID)br.readObject();
		}

		public float getMinValue()
		{
			return minValue;
		}

		public float getMaxValue()
		{
			return maxValue;
		}

		public float getDefaultValue()
		{
			return defaultValue;
		}

		public ParamID getParamID()
		{
			return paramId;
		}
	}
}
