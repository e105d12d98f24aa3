using System.IO;
using UnityEngine;

namespace live2d.util
{
	public static class FileUtil
	{
		/// <summary>
		/// A file among the resources, named by its path; the resources know it without its
		/// extension.
		/// </summary>
		public static TextAsset ReadTextAsset(string path)
		{
			return Resources.Load<TextAsset>(Path.ChangeExtension(path, null));
		}
	}

	public static class LogUtil
	{
		public static void DebugLog(string message)
		{
			Debug.Log(message);
		}
	}
}
