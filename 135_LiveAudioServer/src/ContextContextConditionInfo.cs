using PRIRORA.RalneRen.AppInit;

namespace LiveAudioServer
{
	/// <summary>
	/// Application entry point for the LiveAudioServer Application.
	/// </summary>
	internal class ContextContextConditionInfo
	{
		/// <summary>
		/// The app is built once in the static initializer before Main runs.
		/// </summary>
		private static readonly ComponentTableConditionInfo app = new ComponentTableConditionInfo();

		private static void Main(string[] args)
		{
			app.Main(args);
		}
	}
}
