/*
 * Two enums: log severity from Debug to Error, and media playback states.
 */
namespace App.Common
{
	public enum LogLevel
	{
		Debug, Information, Warning,Error,
	}

	public enum PlaybackState
	{
		Stopped, Playing, Paused, Buffering, Ended,
	}
}
