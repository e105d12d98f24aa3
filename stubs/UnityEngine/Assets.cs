// Stand-in for the Unity engine's assets (UnityEngine): Resources, text assets, textures, audio,
// asset bundles and WWW, served from what the host registered and from local folders. Art is a
// blank placeholder.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public byte[] bytes { get; private set; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		public TextAsset(byte[] bytes) { this.bytes = bytes; }
		public TextAsset(string text) : this(System.Text.Encoding.UTF8.GetBytes(text)) { }
	}

	public class Texture2D : Object { }

	public class Sprite : Object { }
	public class AudioClip : Object
	{
		public float length = 1f;
	}
	public class PhysicsMaterial2D : Object { }

	public static class Resources
	{
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		/// <summary>What the host registered under the path, else a file of that name (with any
		/// extension) in the resources folder: text, or a blank placeholder for art and sound.</summary>
		static Object Load(string path, Type type)
		{
			Object asset;
			if (Engine.resources.TryGetValue(path, out asset)) return type.IsInstanceOfType(asset) ? asset : null;
			return Engine.resourcesFolder == null ? null : FromFolder(Engine.resourcesFolder, path, type);
		}

		internal static Object FromFolder(string folder, string path, Type type)
		{
			string file = Path.Combine(folder, path);
			if (!File.Exists(file))
			{
				string dir = Path.GetDirectoryName(file);
				if (!Directory.Exists(dir)) return null;
				file = Directory.GetFiles(dir, Path.GetFileName(file) + ".*")
					.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path));
				if (file == null) return null;
			}
			Object asset;
			if (type == typeof(Texture2D)) asset = new Texture2D();
			else if (type == typeof(AudioClip)) asset = new AudioClip();
			else if (type == typeof(Sprite)) asset = new Sprite();
			else if (type.IsAssignableFrom(typeof(TextAsset))) asset = new TextAsset(File.ReadAllBytes(file));
			else return null;
			asset.name = Path.GetFileNameWithoutExtension(path);
			return asset;
		}
	}

	/// <summary>A bundle read from a local folder: each file is one asset.</summary>
	public class AssetBundle : Object
	{
		internal string folder;
		public Object Load(string name, Type type) { return Resources.FromFolder(folder, name, type); }
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	/// <summary>Reads "file://" addresses (and plain paths) from this machine only.</summary>
	public class WWW
	{
		string url;
		public WWW(string url) { this.url = url; }
		public AssetBundle assetBundle
		{
			get { return new AssetBundle { folder = url.StartsWith("file://") ? url.Substring(7) : url }; }
		}
	}
}
