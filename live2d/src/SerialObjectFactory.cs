/*
 * Turns a numeric class number read from serialized data into a new empty object of the matching
 * type. Numbers it does not handle print a notice through UtDebug and return null.
 */
namespace live2d{
	//C-style fileformat1 label definitions
	internal class SerialObjectFactory{
		public const int ClassIdSix = 6;
		public const int ClassIdSeven = 7;
		public const int ClassIdEight = 8;
		public const int ClassIdNine = 9;
		public const int ClassIdNineAlias = 9;
		public const int FormatHeaderId = -2004318072;
		public const int ClassIdZero = 0;
		public const int ClassIdTwentyThree = 23;
		public const int ClassIdThirtyThree = 33;
		
		private static void PrintNotImplemented( int classNo){
			string format = "FileFormat1 :: not implemented classNo : {0}\n";
			object[] objArray = new object[]{
				classNo
			};
			UtDebug.print( format, objArray);
		}
		
		/// <summary>
		/// Only 65 to 70, 131, 133, 136, 137 and 142 create objects; every other number yields
		/// null.
		/// </summary>
		public static object CreateObjectForClass( int classNo)
		{
			if (classNo < 40)
			{
				PrintNotImplemented(classNo);
				return null;
			}
			if (classNo < 50)
			{
				PrintNotImplemented(classNo);
				return null;
			}
			if (classNo < 60)
			{
				PrintNotImplemented(classNo);
				return null;
			}
			if (classNo < 100)
			{
				switch (classNo)
				{
					case 65:
						return new WarpDeformer();
					case 66:
						return new PivotManager();
					case 67:
						return new PivotEntry();
					case 68:
						return new RotationDeformer();
					case 69:
						return new TransformState();
					case 70:
						return new MeshDrawData();
					default:
						PrintNotImplemented(classNo);
						return null;
				}
			}
			if (classNo < 150)
			{
				switch (classNo)
				{
					case 131:
						return new ParamDefFloat();
					case 132:
					case 134:
					case 135:
						// These three leave the switch and reach the final notice, so they also
						// return null.
						break;
					case 133:
						return new PartsData();
					case 136:
						return new ModelImpl();
					case 137:
						return new ParamDefSet();
					case 142:
						return new AvatarPartsItem();
					default:
						PrintNotImplemented(classNo);
						return null;
				}
			}
			PrintNotImplemented(classNo);
			return null;
		}
		
		
	}
}
