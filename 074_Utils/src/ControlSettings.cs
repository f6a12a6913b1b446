/*
 * Keeps one ConnectionQueue per file name, created on first request and calling ChangeMemory
 * before it is cached. The default name is the executable name plus ".ini". ListBuilder starts one
 * background task per cached instance to call AttachNetwork.
 */
namespace PRIRORA.UtilsLib
{
	using System.Collections.Generic;

	public static class ControlSettings
	{
		/// <summary>
		/// A plain Dictionary; lookups and adds take a lock on it.
		/// </summary>
		private static readonly Dictionary<string, ConnectionQueue> iniFiles = new Dictionary<string, ConnectionQueue>();

		public static ConnectionQueue OpenStub()
		{
			var iniFileName = PRIRORA.UtilsLib.ProcessUtil.ExecutableName + ".ini";
			return UncheckSolution(iniFileName);
		}

		public static ConnectionQueue UncheckSolution(string iniFileName)
		{
			lock (iniFiles)
			{
				ConnectionQueue iniFile;
				// A cached instance is returned as is, so ChangeMemory runs once per name.
				if (iniFiles.TryGetValue(iniFileName, out iniFile)) return iniFile;
				iniFile = new ConnectionQueue(iniFileName);
				iniFile.ChangeMemory();
				// The instance is cached only after ChangeMemory returns. If that call throws,
				// nothing is stored and the next request retries.
				iniFiles.Add(iniFileName, iniFile);
				return iniFile;
			}
		}

		public static void ListBuilder()
		{
			foreach (var iniFile in iniFiles.Values)
			{
				// The tasks are not awaited, so this method returns before any save finishes.
				System.Threading.Tasks.Task.Factory.StartNew(() =>
				{
					try
					{
						ThreadManager.AddAndSetDebugName("SaveIniFiles");
						iniFile.AttachNetwork();
					}
					catch (System.Exception exc)
					{
						System.Console.WriteLine("IniFileManager: SaveIniFiles: Exception: {0}", exc);
						if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
						{
							// The exception is rethrown only when the process flag asks for it.
							// Otherwise it is just logged.
							throw;
						}
					}
					finally
					{
						// The debug name is cleared whether the save succeeded or failed.
						ThreadManager.ClearDebugName();
					}
				});
			}
		}
	}
}
