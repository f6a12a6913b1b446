using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	/// <summary>
	/// True only in offline setup, where neither a real nor a pretended console is present.
	/// </summary>
	public static class DatabaseContextRegistryTree
	{
		/// <summary>
		/// The device name
		/// </summary>
		public	const	string
			urlList
			=
				"TALBEREN LDE";

		/// <summary>
		/// Gets a value indicating whether [attach talberen device].
		/// </summary>
		public static bool TestStream => !ProcessUtil.IsOnAConsole&&!ProcessUtil.PretendOnAConsole;
	}
}
