using System;

/// <summary>
/// The screen's wipe: WipeIn covers it, then calls back; WipeOut uncovers it.
/// </summary>
public static class Wipe
{
	private const float WipeTime = 0.5f;

	public static bool IsCovered { get; private set; }

	public static void WipeIn(Action done)
	{
		IsCovered = true;
		DelayTask.Request(done, WipeTime);
	}

	public static void WipeOut()
	{
		IsCovered = false;
	}
}
