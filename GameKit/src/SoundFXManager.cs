using UnityEngine;

/// <summary>
/// Plays a sound effect by its name, from Sounds/ among the resources, once.
/// </summary>
public static class SoundFXManager
{
	public static void Play(string name)
	{
		Play(name, Vector3.zero);
	}

	public static void Play(string name, Vector3 position)
	{
		AudioClip clip = Resources.Load<AudioClip>("Sounds/" + name);
		if (clip == null)
		{
			return;
		}
		GameObject obj = new GameObject("SoundFX " + name);
		obj.transform.position = position;
		AudioSource source = obj.AddComponent<AudioSource>();
		source.clip = clip;
		source.Play();
		Object.Destroy(obj, clip.length);
	}
}
