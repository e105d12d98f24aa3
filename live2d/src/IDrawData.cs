namespace live2d
{
	/// <summary>
	/// A drawable of the model (a mesh), as the model context runs it.
	/// </summary>
	internal interface IDrawData
	{
		IDrawContext init(ModelContext mdc);
		void setupInterpolate(ModelContext mdc, IDrawContext cdata);
		void setupTransform(ModelContext mdc, IDrawContext cdata);
		void draw(DrawParam dp, ModelContext mdc, IDrawContext cdata);
		DrawDataID getDrawDataID();
		int getDrawOrder(ModelContext mdc, IDrawContext cdata);
		float getOpacity(ModelContext mdc, IDrawContext cdata);
	}

	/// <summary>
	/// Runtime state of one drawable: the blended draw order and opacity, its part's opacity and
	/// whether the parameters lie outside its keys.
	/// </summary>
	internal class IDrawContext
	{
		internal bool[] paramOutside = new bool[1];
		internal int interpolatedDrawOrder;
		internal float interpolatedOpacity = 1f;
		internal float partsOpacity = 1f;
		internal bool available = true;

		internal IDrawContext(IDrawData src)
		{
		}
	}

	/// <summary>
	/// Where a model draws: base colour and alpha applied to every mesh, and the draw calls.
	/// </summary>
	internal abstract class DrawParam
	{
		protected float baseRed = 1f;
		protected float baseGreen = 1f;
		protected float baseBlue = 1f;
		protected float baseAlpha = 1f;

		public abstract void setupDraw();

		public abstract void setCurrentDDID(DrawDataID id);

		public abstract void drawTexture(int textureNo, int indexCount, ushort[] indexArray, float[] vertexArray, float[] uvArray, float opacity, int colorType);
	}
}
