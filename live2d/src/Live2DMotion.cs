/*
 * Parses a line-based motion text into rows of per-frame values, then plays them back by writing
 * values into a model on each update. loadMotion reads the bytes once. Lines starting with '#' are
 * skipped, '$' lines can set the frame rate, and 'name=v0,v1,...' lines become Motion entries. The
 * longest row sets maxFrameCount, and together with framesPerSecond it gives durationMSec.
 * updateParamExe turns the time elapsed since the queue entry's start into a frame index and
 * writes each entry's value blended by weight. Past the last frame it either restarts the entry's
 * clock or marks the entry finished.
 */
using System.Collections.Generic;
using System.Text;

namespace live2d
{
	public class Live2DMotion : AMotion
	{
		private const string VisiblePrefix = "VISIBLE:";
		/// <summary>
		/// The LAYOUT prefix is seven bytes long, which is why the layout branch reads its sub-key
		/// and name at nameStart + 7.
		/// </summary>
		private const string LayoutPrefix = "LAYOUT:";
		/// <summary>
		/// Replaced only by a '$' line whose value lies strictly between 5 and 121.
		/// </summary>
		private float framesPerSecond = 30f;
		/// <summary>
		/// Length of the longest value row. Playback treats reaching this frame index as the end.
		/// </summary>
		private int maxFrameCount = 0;
		/// <summary>
		/// Stays -1 until loadMotion computes it from maxFrameCount and framesPerSecond.
		/// </summary>
		private int durationMSec = -1;
		private bool loop = false;
		private List<Motion> motions = new List<Motion>();
		private int instanceId;
		private float lastWeight;
		private static int instanceCount = 0;
		/// <summary>
		/// Scratch buffer shared by all instances. It is cleared for each line and copied out with
		/// ToArray, so each Motion gets its own array.
		/// </summary>
		private static List<float> tempValues = new List<float>();

		public Live2DMotion()
		{
			instanceId = instanceCount++;
			framesPerSecond = 30f;
			maxFrameCount = 0;
			loop = false;
			durationMSec = -1;
			lastWeight = 0f;
		}

		/// <summary>
		/// Scans the buffer byte by byte. Line-end bytes are ignored by the switch, and every other
		/// byte goes through the default branch, which consumes the rest of its line. Each inner
		/// scan stops on a line end without consuming it, so the outer loop's increment steps over
		/// it.
		/// </summary>
		public static Live2DMotion loadMotion(byte[] str)
		{
			Live2DMotion result = new Live2DMotion();
			int length = str.Length;
			// One-element slot through which ParseDouble reports the index where the parsed number
			// ended.
			int[] endPos = new int[1];
			result.maxFrameCount = 0;
			for (int i = 0; i < length; i++)
			{
				char c = (char)(str[i] & 255);
				switch (c)
				{
				default:
				{
                    // Comment line: advance to the line end and drop everything before it.
                    if (c == '#')
                    {
                        for (; i < length; i++)
                        {
                            if (str[i] == 10 || str[i] == 13)
                            {
                                break;
                            }
                        }
                        break;
                    }

                    if (c == '$')
                    {
                        int keyStart = i;
                        int equalsIndex = -1;
                        while (i < length)
                        {
                            c = (char)(str[i] & 255);
                            if (c == '\r' || c == '\n')
                            {
                                break;
                            }
                            if (c == '=')
                            {
                                equalsIndex = i;
                                break;
                            }
                            i++;
                        }
                        bool isFps = false;
                        if (equalsIndex >= 0)
                        {
                            // A '$' key counts as the frame rate only when '=' sits exactly four
                            // bytes after the '$' and the three bytes between match the fixed
                            // codes.
                            if (equalsIndex == keyStart + 4 && str[keyStart + 1] == 102 && str[keyStart + 2] == 112 && str[keyStart + 3] == 115)
                            {
                                isFps = true;
                            }
                            i = equalsIndex + 1;
                            while (i < length && (c = (char)(str[i] & 255)) != '\r' && c != '\n')
                            {
                                if (c != ',' && c != ' ' && c != '\t')
                                {
                                    float value = (float)ByteParser.ParseDouble(str, length, i, endPos);
                                    if (endPos[0] > 0)
                                    {
                                        if (isFps && 5f < value && value < 121f)
                                        {
                                            result.framesPerSecond = value;
                                        }
                                    }
                                    // Jumps to the end of the parsed number. The loop's i++ then
                                    // steps over the delimiter that follows it.
                                    i = endPos[0];
                                }
                                i++;
                            }
                        }
                        // Discards the rest of the line, including a '$' line that has no '='.
                        while (i < length && str[i] != 10 && str[i] != 13)
                        {
                            i++;
                        }
                        break;
                    }
                    // A line starting with a letter or underscore is a parameter row. If it has no
                    // '=', nothing is added.
                    if (('a' <= c && c <= 'z') || ('A' <= c && c <= 'Z') || c == '_')
                    {
                        int nameStart = i;
                        int equalsIndex = -1;
                        while (i < length)
                        {
                            c = (char)(str[i] & 255);
                            if (c == '\r' || c == '\n')
                            {
                                break;
                            }
                            if (c == '=')
                            {
                                equalsIndex = i;
                                break;
                            }
                            i++;
                        }
                        if (equalsIndex >= 0)
                        {
                            Motion motion = new Motion();
                            if (ByteParser.MatchesAt(str, nameStart, VisiblePrefix))
                            {
                                motion.Kind = Motion.KindVisible;
                                // VISIBLE rows keep the whole key, prefix included, as ParamName.
                                motion.ParamName = Encoding.UTF8.GetString(str, nameStart, equalsIndex - nameStart);
                            }
                            else if (ByteParser.MatchesAt(str, nameStart, LayoutPrefix))
                            {
                                // Layout rows drop the prefix, so "LAYOUT:X=..." gives ParamName
                                // "X". A sub-key that matches none of the checks leaves Kind at
                                // its default 0, which equals KindNone.
                                motion.ParamName = Encoding.UTF8.GetString(str, nameStart + 7, equalsIndex - nameStart - 7);
                                if (ByteParser.MatchesAt(str, nameStart + 7, "ANCHOR_X"))
                                {
                                    motion.Kind = Motion.KindAnchorX;
                                }
                                else if (ByteParser.MatchesAt(str, nameStart + 7, "ANCHOR_Y"))
                                {
                                    motion.Kind = Motion.KindAnchorY;
                                }
                                else if (ByteParser.MatchesAt(str, nameStart + 7, "SCALE_X"))
                                {
                                    motion.Kind = Motion.KindScaleX;
                                }
                                else if (ByteParser.MatchesAt(str, nameStart + 7, "SCALE_Y"))
                                {
                                    motion.Kind = Motion.KindScaleY;
                                }
                                else if (ByteParser.MatchesAt(str, nameStart + 7, "X"))
                                {
                                    motion.Kind = Motion.KindParamX;
                                }
                                else if (ByteParser.MatchesAt(str, nameStart + 7, "Y"))
                                {
                                    motion.Kind = Motion.KindParamY;
                                }
                            }
                            else
                            {
                                motion.Kind = Motion.KindNone;
                                motion.ParamName = Encoding.UTF8.GetString(str, nameStart, equalsIndex - nameStart);
                            }
                            // The row is added before its values are parsed, so a row with no
                            // numbers is kept with an empty array. Playback skips such rows.
                            result.motions.Add(motion);
                            int count = 0;
                            tempValues.Clear();
                            for (i = equalsIndex + 1; i < length && (c = (char)(str[i] & 255)) != '\r' && c != '\n'; i++)
                            {
                                if (c != ',' && c != ' ' && c != '\t')
                                {
                                    float value = (float)ByteParser.ParseDouble(str, length, i, endPos);
                                    if (endPos[0] > 0)
                                    {
                                        tempValues.Add(value);
                                        count++;
                                        int nextIndex = endPos[0];
                                        // If the parser reports an end before the current index,
                                        // this line's reading stops so the loop cannot move
                                        // backwards.
                                        if (nextIndex < i)
                                        {
                                            System.Console.Write("Illegal state . @Live2DMotion loadMotion()\n");
                                            break;
                                        }
                                        i = nextIndex;
                                    }
                                }
                            }
                            motion.Values = tempValues.ToArray();
                            // Example: rows with 60 and 90 values leave maxFrameCount at 90.
                            if (count > result.maxFrameCount)
                            {
                                result.maxFrameCount = count;
                            }
                        }
                    }
                    break;
				}
				case '\n':
					break;
				case '\r':
					break;
				}
			}
            // Integer milliseconds. For example, 90 frames at 30 fps gives 1000*90/30 = 3000. A
            // text with no rows gives 0.
            result.durationMSec = (int)(1000 * result.maxFrameCount / result.framesPerSecond);
			return result;
		}

		public override int getDurationMSec()
		{
			// A looping motion reports -1, meaning it has no fixed length.
			return (!loop) ? durationMSec : -1;
		}

		/// <summary>
		/// Sets each row's parameter for the current time. The queue entry supplies the start time
		/// and receives the restart or finished state when the last frame is passed.
		/// </summary>
		public override void updateParamExe(ALive2DModel model, long timeMSec, float weight, MotionQueueEnt motionQueueEnt)
		{
			long elapsed = timeMSec - motionQueueEnt.StartTimeMSec;
			// Example: 1050 ms elapsed at 30 fps gives frame 31.5, so frameIndex is 31 and
			// fraction is 0.5.
			float frame = elapsed * framesPerSecond / 1000f;
			int frameIndex = (int)frame;
			float fraction = frame - frameIndex;
			for (int i = 0; i < motions.Count; i++)
			{
				Motion motion = motions[i];
				int valueCount = motion.Values.Length;
				if (valueCount == 0)
				{
					continue;
				}
				string paramName = motion.ParamName;
				if (motion.Kind == Motion.KindVisible)
				{
					// Visibility is stepped, not interpolated, and past the row's end it holds the
					// last value.
					float visibleValue = motion.Values[(frameIndex >= valueCount) ? (valueCount - 1) : frameIndex];
					model.setParamFloat(paramName, visibleValue);
				}
				else if (motion.Kind < Motion.KindParamX || motion.Kind > Motion.KindScaleY)
				{
					int paramIndex = model.getParamIndex(paramName);
					ModelContext modelContext = model.getModelContext();
					float max = modelContext.getParamMax(paramIndex);
					float min = modelContext.getParamMin(paramIndex);
					// Example: a parameter ranging from 0 to 1 gets a threshold of 0.4.
					float jumpThreshold = 0.4f * (max - min);
					float current = modelContext.getParamFloat(paramIndex);
					float value0 = motion.Values[(frameIndex >= valueCount) ? (valueCount - 1) : frameIndex];
					// Both frame indexes are clamped to the row's last value, so short rows hold
					// their final value while longer rows continue.
					float value1 = motion.Values[(frameIndex + 1 >= valueCount) ? (valueCount - 1) : (frameIndex + 1)];
					float target;
					// A change between neighbouring frames larger than 40% of the range is treated
					// as a cut. For example, 0.1 to 0.7 in a 0 to 1 range holds 0.1 instead of
					// blending toward 0.7.
					if ((value0 < value1 && value1 - value0 > jumpThreshold) || (value0 > value1 && value0 - value1 > jumpThreshold))
					{
						target = value0;
					}
					else
					{
						target = value0 + (value1 - value0) * fraction;
					}
					// Weight mixes from the model's current value toward the target. Example:
					// current 0.2, target 0.6, weight 0.5 gives 0.4.
					float blended = current + (target - current) * weight;
					model.setParamFloat(paramName, blended);
				}
			}
			// The end test uses the longest row, so shorter rows have already been holding their
			// last value by this point.
			if (frameIndex >= maxFrameCount)
			{
				if (loop)
				{
					// Looping restarts the clock at the current time, so the next update begins
					// again at frame 0.
					motionQueueEnt.StartTimeMSec = timeMSec;
					motionQueueEnt.LoopStartTimeMSec = timeMSec;
				}
				else
				{
					motionQueueEnt.Finished = true;
				}
			}
			lastWeight = weight;
		}

		/// <summary>
		/// One parsed row: the target name, a kind code and one value per frame.
		/// </summary>
		internal class Motion
		{
			internal const int KindNone = 0;
			internal const int KindVisible = 1;
			internal const int KindParamX = 100;
			internal const int KindParamY = 101;
			internal const int KindAnchorX = 102;
			internal const int KindAnchorY = 103;
			internal const int KindScaleX = 104;
			internal const int KindScaleY = 105;
			internal string ParamName;
			internal float[] Values;
			internal int Kind;

			internal Motion()
			{
			}
		}
	}
}
