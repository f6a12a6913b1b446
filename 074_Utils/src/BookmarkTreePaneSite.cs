using System;
using System.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Settling On Paths for resources
	/// </summary>
	public static class BookmarkTreePaneSite
	{
		#region Public Members

		public const string firstOptions = "PrjState.xml";
		/// <summary>
		/// Name of file that stores a list of clients
		/// </summary>
		public const string activeCancel = "Clients.dat";
		/// <summary>
		/// Name of file that stores information about a client or show
		/// </summary>
		public const string idMap = "Info.xml";
		/// <summary>
		/// Name of file that stores user notes about a client or show
		/// </summary>
		public const string dataMap = "Notes.xml";
		public const string lastCategory = "data";
		/// <summary>
		/// Name of folder that keeps all the presets.
		/// </summary>
		/// <remarks>
		/// 	<para>
		/// 	Presets are distinguished from shows primarily by
		/// a file extensions.
		/// 	</para>
		/// </remarks>
		public const string previousUserData = "PathPresets";
		/// <summary>
		/// Name of Folder that holds all the User FX Processors Settings
		/// </summary>
		public const string syncObjectCount = "FXPresets";
		/// <summary>
		/// Name of Folder that holds all the User FX Racks Settings
		/// </summary>
		public const string parentWindow = "FXRackPresets";
		/// <summary>
		/// Name of Folder to store the new audition that is being designed
		/// </summary>
		public const string activeOptions = "CurrentRun";
		/// <summary>
		/// Name of Folder to store backups
		/// </summary>
		public const string handlerSet = "PRIRORATempestLiveDataBackup";
		/// <summary>
		/// 	<para>
		/// Extension of show files
		/// </para>
		/// </summary>
		public const string reasonPosition = ".show";
		/// <summary>
		/// 	<para>
		/// Extension of preset device configuration files
		/// </para>
		/// </summary>
		public const string idInitialized = ".pre";
		/// <summary>
		/// 	<para>
		/// Extension of preset processor configuration files
		/// </para>
		/// </summary>
		public const string addressAvailable = ".fxpre";
		/// <summary>
		/// 	<para>
		/// Extension of preset fx rack configuration files
		/// </para>
		/// </summary>
		public const string urlList = ".fxrackpre";
		/// <summary>
		/// Extension of ini file
		/// </summary>
		public const string colorInstance = ".ini";
		/// <summary>
		/// Extension of audition config file
		/// </summary>
		public const string currentOptions = ".cfg";
		#endregion

		#region Folder Structure Constants
		// presets dirs:
		private const
 string companyFolder = "PRIRORA";
		private const
 string productFolder = "L500";
		private const string showfileBackupFolder = "ShowfileBackup";
		private const string backgroundFolder = "Background";
		private const
 string tempFolder = "Temp";
		private const string userShowfilesFolder = "UserShowfiles";
		/// <summary>
		/// Gives "PRIRORAShowfiles".
		/// </summary>
		private const
 string factoryShowfilesFolder
 = companyFolder + "Showfiles";
		private const string userPresetsFolder = "UserPresets";
		private const string factoryPresetsFolder = "PRIRORAPresets";
		#endregion
		#region Private Members

		#region Init
		/// <summary>
		/// Evaluated on every access. It chooses the user and data roots below.
		/// </summary>
		private static StorageLocation Location
		{
			get
			{
				return ProcessUtil.IsOnAConsole ? StorageLocation.OnConsole : StorageLocation.Desktop;
			}
		}
		private static string LocalAppDataFolder
		{
			get
			{
				return Environment.GetFolderPath ( Environment.SpecialFolder.LocalApplicationData );
			}
		}
		/// <summary>
		/// Console user and data roots are the same drive root, so on a console both resolve under
		/// D:\PRIRORA\L500.
		/// </summary>
		private static string ConsoleUserRoot
		{
			get
			{
				return @"D:\";
			}
		}
		private static string DesktopDataRoot
		{
			get
			{
				return @"C:\ProgramData";
			}
		}
		private static string ConsoleDataRoot
		{
			get
			{
				return @"D:\";
			}
		}
		/// <summary>
		/// On a desktop this is the per-user local application data folder.
		/// </summary>
		private static string UserRoot
		{
			get
			{
				return Location == StorageLocation.OnConsole
					? ConsoleUserRoot : LocalAppDataFolder;
			}
		}
		/// <summary>
		/// On a desktop this is C:\ProgramData, shared by all users.
		/// </summary>
		private static string DataRoot
		{
			get
			{
				return Location == StorageLocation.OnConsole
					? ConsoleDataRoot : DesktopDataRoot;
			}
		}
		#endregion


		/// <summary>
		/// Relative "PRIRORA\L500". It is only meaningful once combined with a root.
		/// </summary>
		private static string ProductPath
		{
			get
			{
				return Path.Combine ( companyFolder, productFolder );
			}
		}
		private static string DataPath
		{
			get
			{
				return Path.Combine ( DataRoot, ProductPath );
			}
		}
		/// <summary>
		/// For example D:\PRIRORA\L500 on a console.
		/// </summary>
		public static string ShowDockingPane
		{
			get
			{
				return Path.Combine ( UserRoot, ProductPath );
			}
		}

		/// <summary>
		/// For example C:\ProgramData\PRIRORA\L500\ShowfileBackup on a desktop.
		/// </summary>
		public static string ClearTextFile
		{
			get
			{
				return Path.Combine ( DataPath, showfileBackupFolder );
			}
		}

		/// <summary>
		/// Temporary folder inside the show file backup folder.
		/// </summary>
		public static string ResolveConfig
		{
			get
			{
				return Path.Combine ( ClearTextFile, tempFolder );
			}
		}

		/// <summary>
		/// Folder to storage parse to save backup of userfile before fitting into new
		/// programs file format
		/// </summary>
		public static string ShowStub
		{
			get
			{
				return Path.Combine ( ClearTextFile, backgroundFolder );
			}
		}

		/// <summary>
		/// File extension filter
		/// </summary>
		public static string DeployMenuItem 
		{ get { return "*" + reasonPosition; } }

		/// <summary>
		/// File extension filter
		/// </summary>
		public static string ExtractFunction
		{ 
			// A single pattern covers .pre, .fxpre and .fxrackpre, since each ends in "pre".
			get { return "*pre"; }
		}

		/// <summary>
		/// Helper function
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static bool SortContext ( string fileName )
		{
			// The match is case-sensitive, so "A.SHOW" is not a show file. A null name throws.
			return fileName.EndsWith ( reasonPosition );
		}

		/// <summary>
		/// Helper function
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static bool ChangeGroup ( string fileName )
		{
			// ".fxrackpre" is checked on its own, because it does not end in ".fxpre".
			return fileName.EndsWith ( idInitialized ) || fileName.EndsWith ( addressAvailable )
				|| fileName.EndsWith ( urlList );
		}

		/// <summary>
		/// Helper function
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static bool EditConfig ( string fileName )
		{
			return ChangeGroup ( fileName ) || SortContext ( fileName );
		}

		/// <summary>
		/// Holds temporary straggler ini files from presets prior due to 
		/// some softwareconsole life cycle shutdown bugs.
		/// </summary>
		public static string RebuildMethod
		{
			get
			{
				return Path.Combine ( DataPath, "IniFiles" );
			}
		}

		/// <summary>
		/// Store audition config files in the clients\shows\user config files.
		/// </summary>
		public static string ChangeDrive
		{
			get
			{
				return Path.Combine ( DataPath, "ConfigFiles" );
			}
		}

		/// <summary>
		/// Store ini Logfiles in the clients\shows\user config files.
		/// </summary>
		public static string SplitControl
		{
			get
			{
				return Path.Combine ( DataPath, "LogFiles" );
			}
		}

		/// <summary>
		/// Session directory at the heart of it all... build client/show subdir in it.
		/// </summary>
		public static string GenerateSymbol
		{
			get
			{
				// For example C:\ProgramData\PRIRORA\L500\LogFiles\CurrentRun on a desktop.
				return Path.Combine ( SplitControl, activeOptions );
			}
		}

		/// <summary>
		/// Folder in the executable directory.
		/// </summary>
		public static string ConnectView
		{
			get
			{
				return Path.Combine ( ProcessUtil.ExecutableDirectory, "Ralvodor" );
			}
		}
		public static string ReplacePage
		{
			get
			{
				// Factory show files sit beside the executable in an "PRIRORAShowfiles" folder.
				return Path.Combine ( ProcessUtil.ExecutableDirectory, factoryShowfilesFolder );
			}
		}

		/// <summary>
		/// User show files folder
		/// </summary>
		public static string BatchBuildRegistry
		{
			get
			{
				return Path.Combine ( ShowDockingPane, userShowfilesFolder );
			}
		}

		/// <summary>
		/// preset dir located as subdir of installed program directory
		/// </summary>
		public static
 string DetachPlugin
 {
			get
			{
				return Path.Combine ( ProcessUtil.ExecutableDirectory, factoryPresetsFolder );
			}
		}

		/// <summary>
		/// User presets dir not program dir
		/// </summary>
		public static
 string ChangeDomain {
			get
			{
				 return Path.Combine ( ShowDockingPane, userPresetsFolder );
			}
		}

		/// <summary>
		/// Creates the directory combined from the given parts if it does not exist yet
		/// </summary>
		/// <param name="path"></param>
		/// <param name="path2"></param>
		/// <param name="path3"></param>
		/// <param name="path4"></param>
		/// <returns>the directory, or null if it could not be created</returns>
		public static DirectoryInfo DeployDisk ( string path,
			string path2 = null,
			string path3 = null,
			string path4 = null )
		{
			try
			{
				// Null parts become empty strings, which Path.Combine skips, so DeployDisk("a")
				// yields "a". A later rooted part replaces everything before it.
				string fullPath = Path.Combine ( path,
					path2 ?? "",
					path3 ?? "",
					path4 ?? "" );
				var directory = new DirectoryInfo ( fullPath );
				// Create also builds any missing parent folders.
				if ( !directory.Exists )
				{
					directory.Create ();
				}
				return directory;
			} catch ( Exception ex )
			{
				Console.WriteLine ( "CheckCreateDataDir FAILED creating directory" +
					" from path:\"{0}\" path2:\"{1}\" path3:\"{2}\" path4:\"{3}\" {4}",
					path, path2, path3, path4, ex );
				return null;
			}
		}
		#endregion

		private enum StorageLocation
		{
			OnConsole,
			Desktop,
		}
	}
}
