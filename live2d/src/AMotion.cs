using System.Collections.Generic;

namespace live2d
{
	/// <summary>
	/// A motion played by the motion queue. Each update weights it by its fade-in from its start
	/// and its fade-out before its end, and hands that weight to updateParamExe.
	/// </summary>
	public abstract class AMotion
	{
		private int fadeInMsec;
		private int fadeOutMsec;

		public void setFadeIn(int msec)
		{
			fadeInMsec = msec;
		}

		public void setFadeOut(int msec)
		{
			fadeOutMsec = msec;
		}

		public int getFadeOut()
		{
			return fadeOutMsec;
		}

		/// <summary>
		/// -1 means the motion has no end.
		/// </summary>
		public virtual int getDurationMSec()
		{
			return -1;
		}

		public void updateParam(ALive2DModel model, MotionQueueEnt motionQueueEnt)
		{
			if (!motionQueueEnt.IsActive || motionQueueEnt.IsFinished())
			{
				return;
			}
			long time = UtSystem.getUserTimeMSec();
			if (motionQueueEnt.StartTimeMSec < 0)
			{
				motionQueueEnt.StartTimeMSec = time;
				int duration = getDurationMSec();
				if (motionQueueEnt.FadeOutTimeMSec < 0 && duration > 0)
				{
					motionQueueEnt.FadeOutTimeMSec = time + duration;
				}
			}
			float weight = 1f;
			if (fadeInMsec > 0)
			{
				weight *= clamp01((time - motionQueueEnt.StartTimeMSec) / (float)fadeInMsec);
			}
			if (fadeOutMsec > 0 && motionQueueEnt.FadeOutTimeMSec >= 0)
			{
				weight *= clamp01((motionQueueEnt.FadeOutTimeMSec - time) / (float)fadeOutMsec);
			}
			updateParamExe(model, time, weight, motionQueueEnt);
			if (motionQueueEnt.FadeOutTimeMSec >= 0 && motionQueueEnt.FadeOutTimeMSec <= time)
			{
				motionQueueEnt.Finished = true;
			}
		}

		private static float clamp01(float value)
		{
			return value < 0f ? 0f : (value > 1f ? 1f : value);
		}

		public abstract void updateParamExe(ALive2DModel model, long timeMSec, float weight, MotionQueueEnt motionQueueEnt);
	}

	/// <summary>
	/// Plays motions on a model: a motion started while others run fades them out; finished
	/// motions leave the queue.
	/// </summary>
	public class MotionQueueManager
	{
		private List<MotionQueueEnt> motions = new List<MotionQueueEnt>();

		public int startMotion(AMotion motion)
		{
			foreach (MotionQueueEnt running in motions)
			{
				running.StartFadeOut(running.Animation.getFadeOut());
			}
			MotionQueueEnt ent = new MotionQueueEnt();
			ent.Animation = motion;
			motions.Add(ent);
			return ent.InstanceId;
		}

		/// <summary>
		/// Runs every motion in the queue; false when there was none.
		/// </summary>
		public bool updateParam(ALive2DModel model)
		{
			bool updated = false;
			for (int i = 0; i < motions.Count; i++)
			{
				MotionQueueEnt ent = motions[i];
				ent.Animation.updateParam(model, ent);
				updated = true;
				if (ent.IsFinished())
				{
					motions.RemoveAt(i--);
				}
			}
			return updated;
		}
	}
}
