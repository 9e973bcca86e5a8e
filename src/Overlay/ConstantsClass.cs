namespace Overlay
{
	public enum Bandwidth
	{
		/// <summary>
		/// Member order sets the underlying values, starting at zero.
		/// </summary>
		Narrowband, Wideband,SuperWideband,Fullband,Automatic,
		// The kinds a floating status note (NotificationHub) also takes; the board colours each
		// note by its kind.
		Mediumband, Gold = Narrowband, Heal = Mediumband,
	}

	public static class AudioDefaults
	{
		public const int SampleRate = 48000;
		public const int ChannelCount = 1;
		/// <summary>
		/// At 48000 samples per second, 960 samples make a 20 ms frame.
		/// </summary>
		public const int FrameSize = 960;
		public const int BitrateStandard = 128000;
		public const int BitrateHigh = 256000;
		public const int RetryCount = 10;
	}

	public enum ChannelLayout
	{
		Mono, Stereo,
		// The colour theme of the panels (ThemeColors); the options window calls the same two
		// themes Modern and Classic.
		Dark = Mono, Light = Stereo, Modern = Dark, Classic = Light,
	}

	public enum StreamDirection
	{
		Input, Output,
		// Which list the chat window shows: private message threads or group chats.
		Message = Input, Group = Output,
	}
}
