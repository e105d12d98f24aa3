/*
 * Returns the parameter id held by a pivot entry.
 */
namespace live2d
{
	internal partial class PivotEntry
	{
		// パラメタID
		internal ParamID getParamID()
		{
			return paramId;
		}
	}
}
