using System;

namespace live2d
{
	/// <summary>
	/// Switches of the runtime: lockIdTables makes the id tables lock; updateOpacityOutsideKeys lets
	/// meshes take their opacity even when their parameters lie outside their keys.
	/// </summary>
	internal static class Live2D
	{
		internal static bool lockIdTables = false;
		internal static bool updateOpacityOutsideKeys = false;
	}

	internal static class UtDebug
	{
		internal static void print(string format, object[] args)
		{
			Console.Write(string.Format(format, args));
		}

		/// <summary>
		/// Each %s of the message takes the next argument.
		/// </summary>
		internal static void error(string message, params object[] args)
		{
			foreach (object arg in args)
			{
				int at = message.IndexOf("%s");
				if (at < 0)
				{
					break;
				}
				message = message.Substring(0, at) + arg + message.Substring(at + 2);
			}
			Console.Error.WriteLine(message);
		}
	}

	/// <summary>
	/// The runtime's clock: the program sets it from its own time, so that motions follow the
	/// game's time.
	/// </summary>
	public static class UtSystem
	{
		private static long userTimeMSec;

		public static long getUserTimeMSec()
		{
			return userTimeMSec;
		}

		public static void setUserTimeMSec(long msec)
		{
			userTimeMSec = msec;
		}
	}

	internal static class UtMath
	{
		internal const float RAD_TO_DEG_F = (float)(180.0 / Math.PI);
		internal const float DEG_TO_RAD_F = (float)(Math.PI / 180.0);

		/// <summary>
		/// The signed angle in radians that turns v2 onto v1, in -PI..PI.
		/// </summary>
		internal static double getAngleNotAbs(float[] v1, float[] v2)
		{
			double angle = Math.Atan2(v1[1], v1[0]) - Math.Atan2(v2[1], v2[0]);
			while (angle < -Math.PI)
			{
				angle += 2 * Math.PI;
			}
			while (angle > Math.PI)
			{
				angle -= 2 * Math.PI;
			}
			return angle;
		}
	}
}
