using UnityEngine;

namespace live2d
{
	/// <summary>
	/// A loaded model: parameters by name, parts' opacity, update and draw.
	/// </summary>
	public abstract class ALive2DModel
	{
		private ModelImpl modelImpl;
		private ModelContext modelContext;

		internal void setModelImpl(ModelImpl impl)
		{
			modelImpl = impl;
			modelContext = new ModelContext(this);
			modelContext.init();
		}

		internal ModelImpl getModelImpl()
		{
			return modelImpl;
		}

		internal ModelContext getModelContext()
		{
			return modelContext;
		}

		/// <summary>
		/// A name the model does not have becomes a new parameter with no range, so that a motion
		/// may set it.
		/// </summary>
		public int getParamIndex(string paramId)
		{
			ParamID id = ParamID.getID(paramId);
			int index = modelContext.getParamIndex(id);
			return index >= 0 ? index : modelContext.addParam(id, 0f, float.MinValue, float.MaxValue);
		}

		public float getParamFloat(string paramId)
		{
			return modelContext.getParamFloat(getParamIndex(paramId));
		}

		internal float getParamDefault(string paramId)
		{
			return modelContext.getParamDefault(getParamIndex(paramId));
		}

		public void setParamFloat(string paramId, float value)
		{
			modelContext.setParamFloat(getParamIndex(paramId), value);
		}

		/// <summary>
		/// -1 when the model has no such part; setting it then does nothing.
		/// </summary>
		public void setPartsOpacity(string partsId, float opacity)
		{
			int index = modelContext.getPartsDataIndex(PartsDataID.getID(partsId));
			if (index >= 0)
			{
				modelContext.setPartsOpacity(index, opacity);
			}
		}

		public float getCanvasWidth()
		{
			return modelImpl.getCanvasWidth();
		}

		public float getCanvasHeight()
		{
			return modelImpl.getCanvasHeight();
		}

		public void update()
		{
			modelContext.update();
		}

		public abstract void draw();
	}

	/// <summary>
	/// A model drawn through the engine: each texture becomes a material of the draw batcher, and
	/// every draw ends with its batches drawn with the model's matrix.
	/// </summary>
	public class Live2DModelUnity : ALive2DModel
	{
		private const string TextureShader = "Unlit/Transparent";
		private DrawBatcher drawBatcher = new DrawBatcher();

		/// <summary>
		/// The stream starts with its mark and its format version; null when the mark is not there.
		/// </summary>
		public static Live2DModelUnity loadModel(byte[] buf)
		{
			BReader br = new BReader(buf);
			if (br.readInt() != SerialObjectFactory.FormatHeaderId)
			{
				UtDebug.error("Live2DModelUnity#loadModel() : not a model stream");
				return null;
			}
			br.setFormatVersion(br.readInt());
			Live2DModelUnity model = new Live2DModelUnity();
			model.setModelImpl((ModelImpl)br.readObject());
			return model;
		}

		public void setTexture(int textureNo, Texture2D texture)
		{
			Material material = new Material(Shader.Find(TextureShader));
			material.mainTexture = texture;
			drawBatcher.SetMaterial(textureNo, material);
		}

		public void setMatrix(Matrix4x4 matrix)
		{
			drawBatcher.SetWorldMatrix(matrix);
		}

		public override void draw()
		{
			getModelContext().draw(drawBatcher);
			drawBatcher.flush();
		}
	}
}
