using UnityEngine;

namespace live2d
{
	/// <summary>
	/// A motion of a model setting: the motion with its fades set on it, and its voice.
	/// </summary>
	public class L2DMotion
	{
		public Live2DMotion Motion { get; private set; }
		public AudioClip Voice { get; private set; }

		public L2DMotion(string name, Live2DMotion motion, int fadeIn, int fadeOut, AudioClip voice)
		{
			Motion = motion;
			Voice = voice;
			motion.setFadeIn(fadeIn);
			motion.setFadeOut(fadeOut);
		}
	}
}
