/*
 * Entry point that passes the command-line arguments to one static application object used as a
 * TempestConsoleApp.
 */
using PRIRORA.TempestAppInit;

namespace LiveAudioServer
{
	internal class Program
	{
		private static readonly ConfigCollectionDriveConverter application = new ConfigCollectionDriveConverter();

		private static void Main(string[] args)
		{
			((TempestConsoleApp)application).Main(args);
		}
	}
}
