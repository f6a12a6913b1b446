using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Ini file data manager with extension methods to support gets/sets of INI files.
	/// </summary>
	public static class DomainContext
	{

		#region Constants

		private static readonly Dictionary<string, ActivityCollection> iniFiles =
			new Dictionary<string, ActivityCollection>();

		#endregion

		#region Methods

		#region Public

		/// <summary>
		/// Uses the file named after the value of ProcessUtil.ExecutableName plus ".ini", cached like
		/// any other name.
		/// </summary>
		public static ActivityCollection ChangeCondition()
		{
			return SaveStore(ProcessUtil.ExecutableName + ".ini");
		}
		/// <summary>
		/// Retrives configuration by name if already exists or creates a new one.
		/// </summary>
		public static ActivityCollection SaveStore(string fileName)
		{
			lock (iniFiles)
			{
				ActivityCollection iniFile;

				if (iniFiles.TryGetValue(fileName, out iniFile))
					return iniFile;

				iniFile = new ActivityCollection(fileName);
				// The result of loading is ignored: a missing or unreadable file still gives an empty,
				// cached collection.
				iniFile.ExitContext();
				iniFiles.Add(fileName, iniFile);
				return iniFile;
			}
		}

		/// <summary>
		/// Saves all ini files in memory.
		/// </summary>
		/// <remarks>
		/// This ini manager works with file extensions of * .ini.
		/// All ini files will be saved to the root application directory.
		/// You do not need to declare a type when you save.
		/// </remarks>
		public static void ExitContext()
		{
			// Each file is saved on its own task, and the method returns before any save finishes.
			foreach (var i in iniFiles.Values)
			{
				// The copy keeps each task bound to its own file rather than the loop variable.
				var ac = i;
				Task.Run(
						() =>
						{
							try
							{
								// Use the filemanager baby!! yo yo.
								ThreadManager.AddAndSetDebugName("SaveIniFiles");
								ac.ClearComponent();
							}
							catch (Exception ex)
							{
								Console.WriteLine("IniFileManager: SaveIniFiles: Exception: {0}", ex);

								if (ProcessUtil.UnhandledExceptionsTerminateProcess)
								{
									// Rethrowing here faults only the task, and nothing waits on
									// that task.
									throw;
								}
							}
							finally
							{
								// Runs even when the save throws, so it is paired with the
								// CloseDirectory call before it.
								ThreadManager.ClearDebugName();
							}
						});
			}
		}
		#endregion Public
		#endregion Methods
	}
}
