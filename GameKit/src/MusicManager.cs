using UnityEngine;

/// <summary>
/// The one music that plays, by its name, from Music/ among the resources; a fade-out lowers
/// it to silence in a second.
/// </summary>
public class MusicManager : MonoBehaviour
{
	private const float FadeOutTime = 1f;
	private static MusicManager instance;
	private AudioSource mSource;
	private bool mFading;

	private static MusicManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new GameObject("MusicManager").AddComponent<MusicManager>();
				instance.mSource = instance.gameObject.AddComponent<AudioSource>();
			}
			return instance;
		}
	}

	public static void Play(string name, bool loop)
	{
		AudioSource source = Instance.mSource;
		Instance.mFading = false;
		source.clip = Resources.Load<AudioClip>("Music/" + name);
		source.loop = loop;
		source.volume = 1f;
		source.Play();
	}

	public static void FadeOut()
	{
		Instance.mFading = true;
	}

	public static bool IsPlaying()
	{
		return Instance.mSource.isPlaying;
	}

	void Update()
	{
		if (mFading)
		{
			mSource.volume -= Time.deltaTime / FadeOutTime;
			if (mSource.volume <= 0f)
			{
				mSource.Stop();
				mFading = false;
			}
		}
	}
}
