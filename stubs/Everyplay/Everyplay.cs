// Stand-in for the Everyplay recording service: it keeps whether it records, is paused, the
// metadata it was given and whether the last recording was asked for; it records nothing.
using System.Collections.Generic;

public static class Everyplay
{
	static bool recording, paused;
	static readonly Dictionary<string, object> Metadata = new Dictionary<string, object>();
	public static int PlayedRecordings { get; private set; }

	public static bool IsRecordingSupported() { return true; }
	public static bool IsRecording() { return recording; }
	public static bool IsPaused() { return paused; }
	public static void StartRecording() { recording = true; paused = false; }
	public static void StopRecording() { recording = false; paused = false; }
	public static void PauseRecording() { if (recording) paused = true; }
	public static void ResumeRecording() { paused = false; }
	public static void SetMetadata(string key, object value) { Metadata[key] = value; }
	public static void PlayLastRecording() { PlayedRecordings++; }
	/// <summary>For the host: a fresh service.</summary>
	public static void Reset() { recording = paused = false; Metadata.Clear(); PlayedRecordings = 0; }
}
