/*
 * Builds the folders and file names where the application keeps user data, shared data, logs,
 * backups and factory content. Helpers classify file names by extension and create directories.
 * Every path property is recomputed on each read: the host type picks the user and common roots,
 * and the product subpath plus a folder name are combined onto them. Factory folders and the
 * Ralvodor folder instead sit under the executable directory.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib {
	/// <summary>
	/// The roots are chosen on every access from ProcessUtil.IsOnAConsole. On a console, user and
	/// common data both resolve to D:\PRIRORA\L500. Standalone user data goes under local application
	/// data and common data goes under C:\ProgramData\PRIRORA\L500.
	/// </summary>
	public static class DataPaths {
		private const string RootFolder = "PRIRORA";
	    private const string ProductFolder = "L500";
	    private const string ShowfileBackupFolder = "ShowfileBackup";
	    private const string BackgroundFolder = "Background";
	    private const string TempFolder = "Temp";
		private const string UserShowfilesFolder = "UserShowfiles";
	    private const string FactoryShowfilesFolder = "PRIRORAShowfiles";
	    private const string UserPresetsFolder = "UserPresets";
	    private const string FactoryPresetsFolder = "PRIRORAPresets";

		public const string ProjectStateFileName = "PrjState.xml";
		public const string ClientsFileName = "Clients.dat";
		public const string InfoFileName = "Info.xml";
		public const string NotesFileName = "Notes.xml";
		public const string DataFolder = "data";

		public const string PathPresetsFolder = "PathPresets";
		public const string FxPresetsFolder = "FXPresets";
		public const string FxRackPresetsFolder = "FXRackPresets";
		public const string CurrentRunFolder = "CurrentRun";
		public const string UserShowfileRecoveryFolder =
		    "PRIRORATempestLiveDataBackup";
		public const string ShowfileExtension = ".show";
		public const string PresetExtension = ".pre";
		public const string FxPresetExtension = ".fxpre";
		public const string FxRackPresetExtension = ".fxrackpre";
		public const string IniExtension = ".ini";
		public const string ConfigExtension = ".cfg";
		private enum HostType {
			OnConsole,
			Standalone
		}

		/// <summary>
		/// Evaluated on every access rather than cached, so a change in ProcessUtil.IsOnAConsole
		/// moves every dependent path on its next read.
		/// </summary>
		private static HostType Host {
			get {
				return ProcessUtil.IsOnAConsole
					? HostType.OnConsole
					: HostType.Standalone;
			}
		}

		/// <summary>
		/// On a standalone host UserShowfilesDirectory becomes this folder plus
		/// PRIRORA\L500\UserShowfiles.
		/// </summary>
		private static string StandaloneUserRoot {
			get {
				return
					Environment.GetFolderPath(Environment.SpecialFolder.
					                          LocalApplicationData);
			}
		}

		private static string ConsoleUserRoot {
			// Path.Combine with this drive root gives D:\PRIRORA\L500 as the data directory.
			get { return @"D:\"; }
		}

		private static string StandaloneCommonRoot {
			get { return @"C:\ProgramData"; }
		}

		private static string ConsoleCommonRoot {
			get { return @"D:\"; }
		}

		private static string UserRoot {
			get {
				return Host == HostType.OnConsole
					? ConsoleUserRoot
					: StandaloneUserRoot;
			}
		}

		private static string CommonRoot {
			get {
				return Host == HostType.OnConsole
					? ConsoleCommonRoot
					: StandaloneCommonRoot;
			}
		}

		private static string ProductSubPath {
			get { return Path.Combine(RootFolder, ProductFolder); }
		}

		private static string CommonDataDirectory {
			get { return Path.Combine(CommonRoot, ProductSubPath); }
		}

		/// <summary>
		/// On a console host this equals the common data directory, because both roots are D:\.
		/// </summary>
		public static string UserDataDirectory {
			get { return Path.Combine(UserRoot, ProductSubPath); }
		}

		/// <summary>
		/// For example, on a standalone host ShowfileBackupTempDirectory is
		/// C:\ProgramData\PRIRORA\L500\ShowfileBackup\Temp.
		/// </summary>
		public static string ShowfileBackupDirectory { get { return Path.Combine(CommonDataDirectory, ShowfileBackupFolder); } }

		public static string ShowfileBackupTempDirectory { get { return Path.Combine(ShowfileBackupDirectory, TempFolder); } }

		public static string ShowfileBackupBackgroundDirectory { get { return Path.Combine(ShowfileBackupDirectory, BackgroundFolder); } }

		public static string ShowfileFilter { get { return "*" + ShowfileExtension; } }
		/// <summary>
		/// Matches any name ending in pre, so .pre, .fxpre and .fxrackpre files all pass, as would
		/// a name ending in pre with no dot before it.
		/// </summary>
		public static string PresetFilter { get { return "*pre"; } }

		public static bool IsShowfile(string fileName)
		{
			// EndsWith is case-sensitive here, so Song.SHOW is not a showfile; a null fileName
			// throws.
			return fileName.EndsWith(ShowfileExtension);
		}
		public static bool IsPreset(string fileName)
		{
			// Three tests are needed because .fxpre and .fxrackpre do not end with .pre. For
			// example Mix.fxpre fails the first test and passes the second.
			return fileName.EndsWith(PresetExtension) || fileName.EndsWith(FxPresetExtension) || fileName.EndsWith(FxRackPresetExtension);
		}
		public static bool IsShowfileOrPreset(string fileName)
		{
			return IsPreset(fileName) || IsShowfile(fileName);
		}

		public static string IniFilesDirectory { get { return Path.Combine(CommonDataDirectory, "IniFiles"); } }

		public static string ConfigFilesDirectory { get { return Path.Combine(CommonDataDirectory, "ConfigFiles"); } }
		public static string LogFilesDirectory { get { return Path.Combine(CommonDataDirectory, "LogFiles"); } }

		public static string CurrentRunLogDirectory { get { return Path.Combine(LogFilesDirectory, CurrentRunFolder); } }

		/// <summary>
		/// The factory and Ralvodor folders sit beside the executable. They do not move with the
		/// host type.
		/// </summary>
		public static string RalvodorDirectory { get { return Path.Combine(ProcessUtil.ExecutableDirectory, "Ralvodor"); } }

		public static string FactoryShowfilesDirectory {get { return Path.Combine(ProcessUtil.ExecutableDirectory, FactoryShowfilesFolder); }}

		public static string UserShowfilesDirectory { get { return Path.Combine(UserDataDirectory, UserShowfilesFolder); } }
		public static string FactoryPresetsDirectory {get { return Path.Combine(ProcessUtil.ExecutableDirectory, FactoryPresetsFolder); } }

		public static string UserPresetsDirectory { get { return Path.Combine(UserDataDirectory, UserPresetsFolder); } }

		/// <summary>
		/// Creates the directory built from up to four parts if it is missing and returns it. If
		/// combining or creating fails, it writes the error to the console and returns null
		/// instead.
		/// </summary>
		public static DirectoryInfo CheckCreateDataDir(
			string path,
			string path2 = null,
			string path3 = null,
			string path4 = null) {
			try {
				// Null optional parts become empty strings, which Path.Combine skips; a null
				// passed straight through would throw. A rooted later part replaces the parts
				// before it.
				string fullPath =
					Path.Combine(path, path2 ?? "",
					             path3 ?? "", path4 ?? "");
				var directory = new DirectoryInfo(fullPath);
				// Create also builds any missing parent folders, so one call can lay down a whole
				// chain such as LogFiles\CurrentRun.
				if (!directory.Exists) directory.Create();
				return directory;
			}
			catch (Exception e) {
				const string error =
					"CheckCreateDataDir FAILED creating directory from path:\"{0}\" path2:\"{1}\" path3:\"{2}\" path4:\"{3}\" {4}";
				Console.WriteLine(error, path, path2, path3,
				                  path4, e);
				// Callers must handle null, which covers a null path as well as I/O and permission
				// failures.
				return null;
			}
		}
	}
}
