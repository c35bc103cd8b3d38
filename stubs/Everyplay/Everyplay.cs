// Stand-in for the Everyplay recording service: recording is not supported here, so nothing is recorded or shown.
using System;

public static class Everyplay
{
	public static event Action RecordingStarted;
	public static event Action RecordingStopped;
	public static event Action<bool> ReadyForRecording;
	public static event Action<bool> FaceCamRecordingPermission;

	public static bool IsRecordingSupported () { return false; }
	public static void StartRecording () { }
	public static void StopRecording () { }
	public static void Show () { }
	public static void PlayLastRecording () { }
	public static void ShowSharingModal () { }

	// There is no face camera: permission is refused at once and no session ever runs.
	public static void FaceCamRequestRecordingPermission () { FaceCamRecordingPermission?.Invoke (false); }
	public static void FaceCamStartSession () { }
	public static void FaceCamStopSession () { }
	public static bool FaceCamIsSessionRunning () { return false; }
}
