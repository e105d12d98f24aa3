/*
 * Holds the playback state of one motion in a queue: whether it is finished, and its start,
 * loop-start and fade-out times, where -1 means unset. Each new entry takes the next number from a
 * static counter as its InstanceId.
 */
namespace live2d
{
	public class MotionQueueEnt
	{
		internal AMotion Animation;
		internal bool IsActive = true;
		internal bool Finished;
		internal long StartTimeMSec = -1L;
		internal long LoopStartTimeMSec = -1L;
		internal long FadeOutTimeMSec = -1L;
		internal static int InstanceCount = 0;
		internal int InstanceId;

		internal MotionQueueEnt()
		{
			InstanceId = InstanceCount++;
		}

		internal bool IsFinished()
		{
			return Finished;
		}

		internal void StartFadeOut(long msec)
		{
			long userTimeMSec = UtSystem.getUserTimeMSec();
			long fadeOutTime = userTimeMSec + msec;
			// Keeps the earliest requested fade-out. Example: with 5000 already set, a request
			// ending at 4000 replaces it, while one ending at 6000 is ignored.
			if (FadeOutTimeMSec < 0 || fadeOutTime < FadeOutTimeMSec)
			{
				FadeOutTimeMSec = fadeOutTime;
			}
		}
	}
}
