namespace live2d
{
	internal partial class TransformState
	{
		/// <summary>
		/// Copies every field of another state.
		/// </summary>
		internal void copyFrom(TransformState src)
		{
			OffsetX = src.OffsetX;
			OffsetY = src.OffsetY;
			ScaleX = src.ScaleX;
			ScaleY = src.ScaleY;
			Rotation = src.Rotation;
		}
	}
}
