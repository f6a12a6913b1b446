namespace LiveAudioServer
{
	using PRIRORA.UtilsLib;

	public static class WindowTokenConditionInfo
	{
		public const string activeManager = "TALBEREN LDE";

		/// <summary>
		/// True only when not running on a console and not pretending to be one.
		/// </summary>
		public static bool DisconnectNetwork
		{
			get
			{
				return (ProcessUtil.IsOnAConsole == false) && (ProcessUtil.PretendOnAConsole == false);
			}
		}

		public static string ReplaceControl(int index)
		{
			// Appends the index as given, so an index of 2 gives "TALBEREN BLII 2".
			return string.Format("TALBEREN BLII {0}", index);
		}
	}
}
