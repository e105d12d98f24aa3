namespace live2d
{
	/// <summary>
	/// An object of the model stream: BReader creates it by its class number, then lets it read
	/// its own fields in stored order.
	/// </summary>
	public interface ISerializableV2
	{
		void readV2(BReader br);
	}
}
