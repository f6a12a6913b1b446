/*
 * Resolves the folders, file names and extensions the application uses for the product it is
 * running as. The static constructor picks the product from the Options flags, and UncheckAspect
 * can later reset it from a product string. Each product maps to a folder name that goes under
 * PRIRORA, and the root depends on whether ProcessUtil.IsOnAConsole is true. On a console both
 * roots are D:\; otherwise shared data goes under C:\ProgramData and user data under
 * LocalApplicationData. Image, factory showfile and factory preset folders hang off the
 * executable's directory instead, and SearchDevice creates a folder on demand.
 */
using System;
using System.IO;
using PRIRORA.UtilsLib;
using Options;

namespace PRIRORA.UtilsLib
{
	public static class BookmarkDictionary
	{
		#region Directory Path Builders

		/// <summary>
		/// Top-level folder placed between a root and the product folder.
		/// </summary>
		const string PriroraDir = "PRIRORA";
		/// <summary>
		/// Folder name for the Live product; UncheckAspect also looks for this text in product
		/// strings.
		/// </summary>
		const string LiveDir = "L500";
		const string TempestBroadcast = "TempestBroadcast";
		const string NetworkIOController = "NetworkIOController";
		const string NetworkIOUpdater = "NetworkIOUpdater";
		const string XLDeskFirmwareUpdater = "XLDeskFirmwareUpdater";
		const string Exercises = "Exercises";
		const string GroupSnoop = "GroupSnoop";
		const string DanteDotNetTest = "DanteDotNetTest";
		const string ShowfileBackup = "ShowfileBackup";

		#endregion

		public const string PrjState = "PrjState.xml";
		public const string ClientsDat = "Clients.dat";
		public const string InfoXml = "Info.xml";
		public const string Notes = "Notes.xml";

		public const string data				= "data";
		const string Background					= "Background";
		const string TempDir					= "Temp";
		const string UserShowfilesDir			= "UserShowfiles";
		const string UserTemplateshowfilesDir	= "UserTemplateShowfiles";
		const string PRIRORAShowfilesDir			= "PRIRORAShowfiles";

		public const string PathPresetsDir		= "PathPresets";
		public const string FxPresetsDir		= "FXPresets";
		public const string FxRackPresetsDir	= "FXRackPresets";
		public const string CurrentRun			= "CurrentRun";
		const string UserPresetsDir				= "UserPresets";
		const string UserImportExportFolder		= "UserImportExport";
		const string UserPatchFilesDir			= "UserPatchFiles";
		const string UserOfflineConfigFilesDir	= "UserOfflineConfigFiles";
		const string PRIRORAPresetsDir				= "PRIRORAPresets";
		public const string LicenceFilesDir		= "LicenceFiles";
		public const string Snmp				= "SNMP";

		// Packed show file
		public const string SHOW_EXT				= ".show";

		// Path preset
		public const string PRE_EXT					= ".pre";

		// Fx preset
		public const string FXPRE_EXT				= ".fxpre";

		// Fx Rack preset
		public const string FXRACKPRE_EXT			= ".fxrackpre";

		public const string INI_EXT					= ".ini";

		public const string CFG_EXT					= ".cfg";

		// CSV file
		public const string CSV_EXT					= ".csv";

		public const string HTML_EXT				= ".html";
		public const string HTM_EXT					= ".htm";

		public const string PriroraKey_EXT				= ".sslkey";

		/// <summary>
		/// NotSet and Unknown have no folder. Properties that need a product folder throw for both
		/// of them.
		/// </summary>
		public enum LineStream
		{
			NotSet,
			Unknown,
			Live,
			Broadcast,
			NetworkIOController,
			NetworkIOUpdater,
			XLDeskFirmwareUpdater,
			Exercises,
			GroupSnoop,
			DanteDotNetTest
		}

		/// <summary>
		/// Starts as NotSet, but the static constructor replaces it before any other member can be
		/// read.
		/// </summary>
		static LineStream currentProductFileStructure;

		/// <summary>
		/// Chooses which pair of roots the folder properties use.
		/// </summary>
		enum EditorSite
		{
			Desktop,
			ApplicationData
		}

		static BookmarkDictionary ()
		{

			// The first flag that is true wins, so if several flags are set, the earlier checks
			// take priority.
			if (Options.Options.HasLiveFileStructure)
				CurrentProductFileStructure = LineStream.Live;
			else if (Options.Options.HasBroadcastFileStructure)
				CurrentProductFileStructure = LineStream.Broadcast;
			else if (Options.Options.HasDanteControllerFileStructure)
				CurrentProductFileStructure = LineStream.NetworkIOController;
			else if (Options.Options.HasNetworkIoUpdaterFileStructure)
				CurrentProductFileStructure = LineStream.NetworkIOUpdater;
			else if (Options.Options.HasXlDeskFirmwareUpdaterFileStructure)
				CurrentProductFileStructure = LineStream.XLDeskFirmwareUpdater;
			else if (Options.Options.HasExercisesFileStructure)
				CurrentProductFileStructure = LineStream.Exercises;
			else if (Options.Options.HasGroupSnoopFileStructure)
				CurrentProductFileStructure = LineStream.GroupSnoop;
			else if (Options.Options.HasDanteDotNetTestFileStructure)
				CurrentProductFileStructure = LineStream.DanteDotNetTest;
			else
				CurrentProductFileStructure = LineStream.Unknown;
		}

		/// <summary>
		/// A console process counts as the Desktop site.
		/// </summary>
		static EditorSite ViewQueue => ProcessUtil.IsOnAConsole ? EditorSite.Desktop : EditorSite.ApplicationData;

		public static LineStream CurrentProductFileStructure
		{
			get { return currentProductFileStructure; }
			private set
			{ currentProductFileStructure = value;
			}
		}

		/// <summary>
		/// True once a known product is chosen, which is when the product folder properties can be
		/// read without throwing.
		/// </summary>
		public static bool SearchView => CurrentProductFileStructure != LineStream.Unknown && CurrentProductFileStructure != LineStream.NotSet;

		/// <summary>
		/// Matches substrings in order and stops at the first hit, so "TempestBroadcast V2" selects
		/// Broadcast. A string that matches nothing throws and leaves the current product
		/// unchanged.
		/// </summary>
		public static void UncheckAspect (string product)
		{
			if (product.Contains (LiveDir) || product.Contains ("TempestLive"))
				CurrentProductFileStructure = LineStream.Live;

			else if (product.Contains (TempestBroadcast) || product.Contains ("SystemT"))
				CurrentProductFileStructure = LineStream.Broadcast;

			else if (product.Contains (NetworkIOController))
				CurrentProductFileStructure = LineStream.NetworkIOController;

			else if (product.Contains (NetworkIOUpdater))
				CurrentProductFileStructure = LineStream.NetworkIOUpdater;

			else if (product.Contains (XLDeskFirmwareUpdater))
				CurrentProductFileStructure = LineStream.XLDeskFirmwareUpdater;

			else if (product.Contains (Exercises))
				CurrentProductFileStructure = LineStream.Exercises;

			else if (product.Contains (GroupSnoop))
				CurrentProductFileStructure = LineStream.GroupSnoop;

			else if (product.Contains (DanteDotNetTest))
				CurrentProductFileStructure = LineStream.DanteDotNetTest;

			else
				throw new InvalidOperationException ("Cannot set product file structure from product string: '" + product + "'");
		}

		/// <summary>
		/// Per-user local application data folder, used as the user-data root off the console.
		/// </summary>
		private static String FindMenuItem	=> Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData);
		private static String DeployEmulator		=> @"D:\";
		private static String UnregisterActivator	=> @"C:\ProgramData";
		private static String AttachMenu			=> @"D:\";

		/// <summary>
		/// User-data root: D:\ on a console, otherwise LocalApplicationData.
		/// </summary>
		private static String ExitView		=> ViewQueue == EditorSite.Desktop ? DeployEmulator : FindMenuItem;
		/// <summary>
		/// Shared root: D:\ on a console, otherwise C:\ProgramData.
		/// </summary>
		public static String ClearTextFile	=> ViewQueue == EditorSite.Desktop ? AttachMenu : UnregisterActivator;

		/// <summary>
		/// This is the folder name under PRIRORA for the current product. Live maps to "L500",
		/// Broadcast to "TempestBroadcast", and any other product to its own name.
		/// </summary>
		private static string DisableResource
		{
			get
			{
				// Unknown and NotSet fall through to the default case and throw.
				switch (CurrentProductFileStructure)
				{
					case LineStream.Live:
						return LiveDir;

					case LineStream.Broadcast:
						return TempestBroadcast;

					case LineStream.NetworkIOController:
						return NetworkIOController;

					case LineStream.NetworkIOUpdater:
						return NetworkIOUpdater;

					case LineStream.XLDeskFirmwareUpdater:
						return XLDeskFirmwareUpdater;

					case LineStream.Exercises:
						return Exercises;

					case LineStream.GroupSnoop:
						return GroupSnoop;

					case LineStream.DanteDotNetTest:
						return DanteDotNetTest;

                    default:
						throw new InvalidOperationException (string.Format ("Unhandled current product file structure ({0}).", CurrentProductFileStructure));
				}
			}
		}

		/// <summary>
		/// Product name that differs from DisableResource only for Live ("Live" rather than "L500")
		/// and Broadcast ("SystemT" rather than "TempestBroadcast").
		/// </summary>
		private static string AddFunction
		{
			get
			{
				switch (CurrentProductFileStructure)
				{
					case LineStream.Live:
						return "Live";

					case LineStream.Broadcast:
						return "SystemT";

					case LineStream.NetworkIOController:
						return NetworkIOController;

					case LineStream.NetworkIOUpdater:
						return NetworkIOUpdater;

					case LineStream.XLDeskFirmwareUpdater:
						return XLDeskFirmwareUpdater;

					case LineStream.Exercises:
						return Exercises;

					case LineStream.GroupSnoop:
						return GroupSnoop;

					case LineStream.DanteDotNetTest:
						return DanteDotNetTest;

				    default:
						throw new InvalidOperationException (string.Format ("Unhandled current product file structure ({0}).", CurrentProductFileStructure));
				}
			}
		}

		/// <summary>
		/// For Live on the desktop site this gives ChangeOutline = D:\PRIRORA\L500. Off the desktop
		/// site it gives C:\ProgramData\PRIRORA\L500.
		/// </summary>
		private static String SaveOutline  => Path.Combine (PriroraDir, DisableResource);
		/// <summary>
		/// Product folder under the shared root, and the base for the log, config, licence and
		/// backup folders.
		/// </summary>
		public static String ChangeOutline => Path.Combine (ClearTextFile, SaveOutline);
		/// <summary>
		/// The same product folder under the user-data root. For Live off the console this is
		/// LocalApplicationData\PRIRORA\L500.
		/// </summary>
		public static String NavigateMenuItem  => Path.Combine (ExitView,     SaveOutline);
		/// <summary>
		/// A relative path with no root, for example PRIRORA\SystemT for Broadcast.
		/// </summary>
		public static String ReplaceVector => Path.Combine (PriroraDir, AddFunction);

		/// <summary>
		/// Only Live and Broadcast have a fixed install folder, and both are returned with a
		/// trailing separator. Every other product throws.
		/// </summary>
		public static string ReplaceDialog
		{
			get
			{
				if (CurrentProductFileStructure == LineStream.Live)
					return @"C:\Program Files\PRIRORA\TempestLive\";

				if (CurrentProductFileStructure == LineStream.Broadcast)
					return @"C:\Program Files\PRIRORA\TempestBroadcast\";

                throw new InvalidOperationException ("No install directory defined for this product.");
			}
		}

		/// <summary>
		/// Show file backups go under the shared product folder, with Temp and Background folders
		/// beneath them.
		/// </summary>
		public static string CopyDomain		=> Path.Combine (ChangeOutline, ShowfileBackup);
		public static string ResolvePage		=> Path.Combine (CopyDomain, TempDir);
		public static string CleanProject	=> Path.Combine (CopyDomain, Background);

		/// <summary>
		/// Search patterns. "*pre" matches any name ending in "pre", which covers .pre, .fxpre and
		/// .fxrackpre at once.
		/// </summary>
		public static string DetachCommand	=> "*" + SHOW_EXT;
		public static string UpdateMenuItem	=> "*pre";

		public static string FreeDatabase	=> ""                                              + "@";
		public static string SplitQueue				=> FreeDatabase;
		public static string HidePage					=> FreeDatabase + ".";

		// convenience functions
		public static bool ListXmlFile (string fileName)
		{
			// The comparison is case-sensitive, so "a.SHOW" is not treated as a show file.
			return fileName.EndsWith (SHOW_EXT);
		}
		public static bool EnableRegistry (string fileName)
		{
			// All three checks are needed: ".fxpre" ends in "pre" but does not end in ".pre".
			return fileName.EndsWith (PRE_EXT) || fileName.EndsWith (FXPRE_EXT) || fileName.EndsWith (FXRACKPRE_EXT);
		}
		public static bool QuoteOptions (string fileName)
		{
			// True for any preset or show file.
			return EnableRegistry (fileName) || ListXmlFile (fileName);
		}

		// Directory paths

		public static string Search			=> Path.Combine (ChangeOutline, "IniFiles");
		public static string DisposeActivity	=> Path.Combine (ChangeOutline, "ConfigFiles");
		/// <summary>
		/// Log folder under the shared product folder. CheckMemory puts the current run's logs
		/// beneath it.
		/// </summary>
		public static string SortTemplate	=> Path.Combine (ChangeOutline, "LogFiles");

		public static string RemoveDirectory 	=> Path.Combine (ChangeOutline, LicenceFilesDir);
		public static string CheckMemory		=> Path.Combine (SortTemplate, CurrentRun);
		/// <summary>
		/// Broadcast gets the path Images\Ralvodor\ with a trailing separator, while other products
		/// get a bare Ralvodor folder directly under the base.
		/// </summary>
		public static string ViewMemory		=>
				Path.Combine (
						ProcessUtil.ExecutableDirectory,
						(CurrentProductFileStructure == LineStream.Broadcast ? @"Images\Ralvodor\" : @"Ralvodor"));
		/// <summary>
		/// These image folders are relative to the executable's directory, so neither the console
		/// setting nor the product changes them.
		/// </summary>
		public static string CleanQueue		=> Path.Combine (ProcessUtil.ExecutableDirectory, @"Images\FX");
		public static string BuildReference			=> Path.Combine (ProcessUtil.ExecutableDirectory, @"Images\Automation");
		public static string OrderAction				=> Path.Combine (ProcessUtil.ExecutableDirectory, "Images");
		public static string ListAction				=> Path.Combine (ProcessUtil.ExecutableDirectory, @"Images\IoSetup");
		public static string ConnectProject			=> Path.Combine (ProcessUtil.ExecutableDirectory, @"Images\StatusBar");
		public static string SaveEmulator				=> Path.Combine (ProcessUtil.ExecutableDirectory, @"Images\ManualRouting");
		public static string DisablePartition			=> Path.Combine (ProcessUtil.ExecutableDirectory, @"Images\Interop");
		public static string EditDomain		=> Path.Combine (ProcessUtil.ExecutableDirectory, @"Images\ChannelStrip");
		public static string ExitAspect			=> Path.Combine (ProcessUtil.ExecutableDirectory, @"Images\ModalDialog");
		public static string EditWindow				=> Path.Combine (ProcessUtil.ExecutableDirectory, @"Images\Events");
		public static string GenerateMenuItem	=> Path.Combine (ProcessUtil.ExecutableDirectory, @"Images\IoSetupRedundancy");
		public static string ClearNetwork		=> Path.Combine (ProcessUtil.ExecutableDirectory, @"Images\Buttons");

		/// <summary>
		/// Factory showfiles sit beside the executable, while user showfiles and user templates sit
		/// under the user-data product folder.
		/// </summary>
		public static string ReduceBuilder				=> Path.Combine (ProcessUtil.ExecutableDirectory, PRIRORAShowfilesDir);

		public static string DetachActivator			=> Path.Combine (NavigateMenuItem,  UserShowfilesDir);
		public static string HideResource		=> Path.Combine (NavigateMenuItem,  UserTemplateshowfilesDir);

		/// <summary>
		/// Factory presets sit beside the executable, while user presets, import/export, patch and
		/// offline config files sit under the user-data product folder.
		/// </summary>
		public static string SortStub					=> Path.Combine (ProcessUtil.ExecutableDirectory, PRIRORAPresetsDir);
		public static string SearchOutline				=> Path.Combine (NavigateMenuItem,  UserPresetsDir);
		public static string PublishPartition		=> Path.Combine (NavigateMenuItem,  UserImportExportFolder);
		public static string PrintOutline				=> Path.Combine (NavigateMenuItem,  UserPatchFilesDir);
		public static string JoinStore		=> Path.Combine (NavigateMenuItem,  UserOfflineConfigFilesDir);

		/// <summary>
		/// Joins up to four parts, turning null parts into empty ones so Path.Combine skips them,
		/// and creates the folder if it is missing. Any exception, including a null first path, is
		/// written to the console and the method returns null, so callers must check for null.
		/// </summary>
		public static DirectoryInfo SearchDevice (
				string path,
				string path2		= null,
				string path3	= null,
				string path4	= null)
		{
			try
			{
				var dirInfo = new DirectoryInfo (Path.Combine (path, path2 ?? "", path3 ?? "", path4 ?? ""));

				if (!dirInfo.Exists)
					dirInfo.Create ();

				return dirInfo;
			}
			catch (Exception exception)
			{
				Console.WriteLine ("CheckCreateDataDir FAILED creating directory from path:\"{0}\" path2:\"{1}\" path3:\"{2}\" path4:\"{3}\" {4}", path, path2, path3, path4, exception);
				return null;
			}
		}
	}
}
