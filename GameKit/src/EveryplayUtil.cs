/// <summary>
/// Forwards the recording-support check unchanged to the Everyplay plugin.
/// </summary>
public static class EveryplayUtil
{
	public static bool IsRecordingSupported()
	{
		return Everyplay.IsRecordingSupported();
	}
}
