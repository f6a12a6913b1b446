namespace PRIRORA.RalneRen.Platform.IO
{
	using PRIRORA.UtilsLib;

	public static class TalberenUtils
	{
		public const string DanteExpanderDeviceName = "TALBEREN LDE";

		/// <summary>
		///   Determines if we're running as TALBEREN, as opposed to on a console.
		/// </summary>
		public static bool EnvironmentIsTalberen
		{
			get
			{
                // Setting PretendOnAConsole makes a PC run count as a console, so TALBEREN-only paths
                // are skipped.
                return !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole;
			}
		}

		/// <summary>
		///   Converts a bridge port number into a device name.
		/// </summary>
		public static string BridgeDeviceName(int portNumber)
		{
			return string.Format("TALBEREN BRIDGE {0}", portNumber);
		}
	}
}
