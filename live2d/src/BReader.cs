using System;
using System.Collections.Generic;
using System.Text;

namespace live2d
{
	/// <summary>
	/// Reads the model stream. Numbers are 4-byte big-endian ints and IEEE floats. An object is
	/// its kind number followed by its content: the kinds below 60 are the reader's own (null,
	/// strings, the four ids, int and float arrays, lists), and every other number is a class of
	/// SerialObjectFactory that reads its own fields through readV2.
	/// </summary>
	public class BReader
	{
		internal const int KindNull = SerialObjectFactory.ClassIdZero;
		internal const int KindString = 1;
		internal const int KindParamID = 2;
		internal const int KindPartsDataID = 3;
		internal const int KindBaseDataID = 4;
		internal const int KindDrawDataID = 5;
		internal const int KindIntArray = 6;
		internal const int KindFloatArray = 7;
		internal const int KindList = 8;

		private byte[] buffer;
		private int position;
		private int formatVersion;

		public BReader(byte[] buffer)
		{
			this.buffer = buffer;
		}

		public int getFormatVersion()
		{
			return formatVersion;
		}

		public void setFormatVersion(int version)
		{
			formatVersion = version;
		}

		public int readInt()
		{
			int value = (buffer[position] << 24) | (buffer[position + 1] << 16) | (buffer[position + 2] << 8) | buffer[position + 3];
			position += 4;
			return value;
		}

		public float readFloat()
		{
			return BitConverter.Int32BitsToSingle(readInt());
		}

		public string readUTF8String()
		{
			int length = readInt();
			string text = Encoding.UTF8.GetString(buffer, position, length);
			position += length;
			return text;
		}

		public int[] readArrayInt()
		{
			int[] values = new int[readInt()];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = readInt();
			}
			return values;
		}

		public float[] readArrayFloat()
		{
			float[] values = new float[readInt()];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = readFloat();
			}
			return values;
		}

		public object readObject()
		{
			int kind = readInt();
			switch (kind)
			{
				case KindNull:
					return null;
				case KindString:
					return readUTF8String();
				case KindParamID:
					return ParamID.getID(readUTF8String());
				case KindPartsDataID:
					return PartsDataID.getID(readUTF8String());
				case KindBaseDataID:
					return BaseDataID.getID(readUTF8String());
				case KindDrawDataID:
					return DrawDataID.getID(readUTF8String());
				case KindIntArray:
					return readArrayInt();
				case KindFloatArray:
					return readArrayFloat();
				case KindList:
					int count = readInt();
					List<object> list = new List<object>(count);
					for (int i = 0; i < count; i++)
					{
						list.Add(readObject());
					}
					return list;
			}
			object obj = SerialObjectFactory.CreateObjectForClass(kind);
			ISerializableV2 serializable = obj as ISerializableV2;
			if (serializable != null)
			{
				serializable.readV2(this);
			}
			return obj;
		}
	}
}
