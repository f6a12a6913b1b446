/*
 * Works out which directory layout the running product uses and builds file and folder paths from
 * it. The static constructor picks a SymbolAttribute value from the Options flags, and
 * BuildDirectory can later overwrite it from a setup string. That single process-wide value drives
 * the name switches in GenerateClient and PublishDomain. Their results are combined with a drive
 * root chosen through ProcessUtil.IsOnAConsole. Paths relative to the executable, file-name and
 * extension constants, extension tests and FreeSolution, which creates a directory on demand,
 * build on the same pieces.
 */
using System;
using System.IO;
using System.Linq;
using Options;

namespace PRIRORA.UtilsLib
{
	public static class ImageQueue
	{
		/// <summary>
		/// First element of both product-relative paths, QuotePane and SelectDockingPane.
		/// </summary>
		private const string companyName = "Contoso";
		private const string liveName = "L500";
		private const string broadcastName = "TempestBroadcast";
		private const string danteControllerName = "NetworkIOController";
		private const string networkIoUpdaterName = "NetworkIOUpdater";
		private const string xlDeskFirmwareUpdaterName = "XLDeskFirmwareUpdater";
		private const string exercisesName = "Exercises";
		private const string groupSnoopName = "GroupSnoop";
		private const string danteDotNetTestName = "DanteDotNetTest";
		private const string showfileBackup = "ShowfileBackup";
		private const string background = "Background";
		private const string temp = "Temp";
		private const string userShowfiles = "UserShowfiles";
		private const string userTemplateShowfiles = "UserTemplateShowfiles";
		private const string companyShowfiles = "ContosoShowfiles";
		private const string userPresets = "UserPresets";
		private const string userImportExport = "UserImportExport";
		private const string userOfflineConfigFiles = "UserOfflineConfigFiles";
		private const string companyPresets = "ContosoPresets";
		/// <summary>
		/// Public file names and extensions; pathAvailable, parentVariable, uriInitialized and
		/// activeColor are also used by the extension tests further down.
		/// </summary>
		public const string syncObjectPosition = "PrjState.xml";
		public const string timerToken = "Clients.dat";
		public const string valuesDisposed = "Info.xml";
		public const string pathCollection = "Notes.xml";
		public const string messageAvailable = "data";
		public const string firstOptions = "PathPresets";
		public const string handlerMap = "FXPresets";
		public const string nextWrapper = "FXRackPresets";
		public const string wrapper = "CurrentRun";
		public const string pathAvailable = ".show";
		public const string parentVariable = ".pre";
		public const string uriInitialized = ".fxpre";
		public const string activeColor = ".fxrackpre";
		public const string valuesLength = ".ini";
		public const string categoryLength = ".cfg";
		public const string color = ".csv";
		public const string output = ".html";
		public const string reasonHandle = ".htm";
		public const string nextReason = ".contosokey";
		public const string colorHeader = "LicenceFiles";                     // directory path element under product directory
		public const string versionPosition = "SNMP";                // directory path element under product directory

		 // Default to Tempest file structure as a matter of legacy. 
		private static SymbolAttribute nodeID;

		/// <summary>
		/// The flags are tested in a fixed order and the first true one wins, so with two flags set
		/// the earlier branch decides. With none set the layout is SymbolAttribute.Tempest.
		/// </summary>
		static ImageQueue()
		{
			if( Options.Options.HasLiveFileStructure )
				CurrentProductFileStructure = SymbolAttribute.Live;
			else if( Options.Options.HasBroadcastFileStructure )
				CurrentProductFileStructure = SymbolAttribute.Broadcast;
			else if (Options.Options.HasDanteControllerFileStructure)
				CurrentProductFileStructure = SymbolAttribute.DanteController;
			else if (Options.Options.HasNetworkIoUpdaterFileStructure)
				CurrentProductFileStructure = SymbolAttribute.NetworkIOUpdater;
			else if ( Options.Options.HasXlDeskFirmwareUpdaterFileStructure )
				CurrentProductFileStructure = SymbolAttribute.XLDeskFirmwareUpdater;
			else if ( Options.Options.HasExercisesFileStructure )
				CurrentProductFileStructure = SymbolAttribute.Exercises;
			else if ( Options.Options.HasGroupSnoopFileStructure )
				CurrentProductFileStructure = SymbolAttribute.GroupSnoop;
			else if ( Options.Options.HasDanteDotNetTestFileStructure )
				CurrentProductFileStructure = SymbolAttribute.DanteDotNetTest;
			else // default
				CurrentProductFileStructure = SymbolAttribute.Tempest;
		}

		private enum ClientLoader
		{
			Tempest,
			Live
		}

		/// <summary>
		/// Two-way root selector: when ProcessUtil.IsOnAConsole is true, EnableConfig and
		/// TestAssistant return the fixed drive roots; otherwise they return the user's local
		/// application data folder and the ProgramData root.
		/// </summary>
		private static ClientLoader SelectOutline { get { return PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole ? ClientLoader.Tempest : ClientLoader.Live; } }

		/// <summary>
		/// ID of current directory / file structure
		/// </summary>
		public enum SymbolAttribute
		{
			/// <summary>
			/// NetworkIO is the zero value, so nodeID holds it until the static constructor assigns
			/// a layout.
			/// </summary>
			NetworkIO = 0,
			Tempest,	// default
			Live,
			Broadcast,
			DanteController,
			NetworkIOUpdater,
			XLDeskFirmwareUpdater,
			Exercises,
			GroupSnoop,
			DanteDotNetTest
		}

		/// <summary>
		/// The setter is private, so only the static constructor and BuildDirectory change it. The
		/// value is static, so changing it changes every path property read afterwards in the whole
		/// process.
		/// </summary>
		public static SymbolAttribute CurrentProductFileStructure { get { return nodeID; } private set { nodeID = value; } }

		/// <summary>
		/// returns false if the current product simply does not have a directory hierarchy we control (like Tempest, 
		/// which is shared between multiple client programs).
		/// returns true if the current product has a directory hierarchy
		/// built basically that matches the directory hierarchies we build, which works the same for all products
		/// that have them.
		/// </summary>
		public static bool UnregisterTextFile
		{
			get
			{
				// Tempest and NetworkIO return false. These are exactly the two values for which
				// GenerateClient and PublishDomain hit their default case and throw. Callers
				// should check this before reading CloneMenu, OpenProcess or anything built on
				// them.
				switch ( CurrentProductFileStructure )
				{
					case SymbolAttribute.Tempest :
					case SymbolAttribute.NetworkIO : // no machine specific files
						return false;
				}

				return true;
			}
		}

		/// <summary>
		/// sets the current product based on setup string
		/// </summary>
		/// <param name="name"></param>
		/// <remarks>
		/// The only argument to Make.vbs is a string which indicates what product to build (like Tempest which is Embedded IO
		/// or TempestLive which is client-server, or YRC2000, etc).  "setup" in the name of this method represents
		/// that this string is standard across all Make.vbs.
		/// </remarks>
		public static void BuildDirectory(string name)
		{
			// Matching is by case-sensitive substring and in this order, so a string containing
			// both the live and the broadcast markers selects Live. No branch selects Tempest or
			// NetworkIO. An unmatched string throws and leaves the current value unchanged, and a
			// null name throws NullReferenceException from Contains.
			if ( name.Contains( liveName ) || name.Contains( "TempestLive" ) )
				CurrentProductFileStructure = SymbolAttribute.Live;
			else if ( name.Contains( broadcastName ) || name.Contains( "SystemT" ) )
				CurrentProductFileStructure = SymbolAttribute.Broadcast;
			else if ( name.Contains( danteControllerName ) )
				CurrentProductFileStructure = SymbolAttribute.DanteController;
			else if ( name.Contains( networkIoUpdaterName ) )
				CurrentProductFileStructure = SymbolAttribute.NetworkIOUpdater;
			else if ( name.Contains( xlDeskFirmwareUpdaterName ) )
				CurrentProductFileStructure = SymbolAttribute.XLDeskFirmwareUpdater;
			else if ( name.Contains( exercisesName ) )
				CurrentProductFileStructure = SymbolAttribute.Exercises;
			else if ( name.Contains( groupSnoopName ) )
				CurrentProductFileStructure = SymbolAttribute.GroupSnoop;
			else if ( name.Contains( danteDotNetTestName ) )
				CurrentProductFileStructure = SymbolAttribute.DanteDotNetTest;
			else
				throw new InvalidOperationException( string.Format( "Cannot set product file structure from product string: '{0}'", name ) );
		}

		private static string LoadIcon { get { return Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ); } }
		private static string FormatDomain { get { return "D:\\"; } }

		private static string CheckPane { get { return @"C:\ProgramData"; } }
		private static string ProcessAssistant { get { return @"D:\"; } }
		/// <summary>
		/// Root for per-user configuration files, consumed by OpenProcess.
		/// </summary>
		private static string EnableConfig { get { return SelectOutline == ClientLoader.Tempest ? FormatDomain : LoadIcon; } }
		/// <summary>
		/// Root for client images, consumed by CloneMenu.
		/// </summary>
		public static string TestAssistant { get { return SelectOutline == ClientLoader.Tempest ? ProcessAssistant : CheckPane; } }

		private static string GenerateClient
		{
			get
			{
				// Gives the per-product folder name. It has no case for Tempest or NetworkIO, so
				// those fall to the default and throw.
				switch ( CurrentProductFileStructure )
				{
					case SymbolAttribute.Live :
						return liveName;

					case SymbolAttribute.Broadcast :
						return broadcastName;

					case SymbolAttribute.DanteController:
						return danteControllerName;

					case SymbolAttribute.NetworkIOUpdater:
						return networkIoUpdaterName;

					case SymbolAttribute.XLDeskFirmwareUpdater:
						return xlDeskFirmwareUpdaterName;

					case SymbolAttribute.Exercises:
						return exercisesName;

					case SymbolAttribute.GroupSnoop:
						return groupSnoopName;

					case SymbolAttribute.DanteDotNetTest:
						return danteDotNetTestName;

					default:
						throw new InvalidOperationException( string.Format( "Unhandled current product file structure ({0}).", CurrentProductFileStructure ) );
				}
			}
		}

		private static string PublishDomain
		{
			get
			{
				// Matches GenerateClient except for Live and Broadcast, which return shorter
				// literals. For those two layouts SelectDockingPane therefore ends in a different
				// folder than QuotePane.
				switch ( CurrentProductFileStructure )
				{
					case SymbolAttribute.Live :
						return "Live";

					case SymbolAttribute.Broadcast :
						return "SystemT";

					case SymbolAttribute.DanteController:
						return danteControllerName;

					case SymbolAttribute.NetworkIOUpdater:
						return networkIoUpdaterName;

					case SymbolAttribute.XLDeskFirmwareUpdater:
						return xlDeskFirmwareUpdaterName;

					case SymbolAttribute.Exercises:
						return exercisesName;

					case SymbolAttribute.GroupSnoop:
						return groupSnoopName;

					case SymbolAttribute.DanteDotNetTest:
						return danteDotNetTestName;

					default:
						throw new InvalidOperationException( string.Format( "Unhandled current product file structure ({0}).", CurrentProductFileStructure ) );
				}
			}
		}

		/// <summary>
		/// Example: on a console with the Exercises layout, CloneMenu becomes
		/// D:\&lt;company&gt;\Exercises and OpenProcess uses the same tail under its own root.
		/// Under Tempest or NetworkIO every property built on this throws
		/// InvalidOperationException.
		/// </summary>
		private static string QuotePane { get { return Path.Combine( companyName, GenerateClient ); } }	// <company>\<format-specific name>

		// ClientImages
		public static string CloneMenu { get { return Path.Combine( TestAssistant, QuotePane ); } }	// <drive>:\<product name>\<format-specific name>

		// ConfigFiles
		public static string OpenProcess { get { return Path.Combine( EnableConfig, QuotePane ); } }	// <drive>:\<disk space>\<product name>\<format-specific name>

		/// <summary>
		/// With the Broadcast layout this gives &lt;company&gt;\SystemT, while QuotePane gives
		/// &lt;company&gt;\TempestBroadcast.
		/// </summary>
		public static string SelectDockingPane { get { return Path.Combine( companyName, PublishDomain ); } } // <company>\<machine-config>

		public static string ToggleSymbol
		{
			get
			{
				// Only Live and Broadcast have an install directory here; every other layout
				// reaches the throw below.
				if ( CurrentProductFileStructure == SymbolAttribute.Live )
					return @"C:\Program Files\Contoso\TempestLive\";

				if ( CurrentProductFileStructure == SymbolAttribute.Broadcast )
					return @"C:\Program Files\Contoso\TempestBroadcast\";

				throw new InvalidOperationException( "No install directory defined for this product." );
			}
		}

		// showfile backup
		public static string ClearPackage { get { return Path.Combine( CloneMenu, showfileBackup ); } }

		// temp
		public static string ChangeDomain { get { return Path.Combine( ClearPackage, temp ); } }

		// background
		public static string InsertRegistry { get { return Path.Combine( ClearPackage, background ); } }

		// wildcard for *.show
		public static string FindSymbol { get { return "*" + pathAvailable; } }

		/// <summary>
		/// Matches all three preset extensions (.pre, .fxpre, .fxrackpre), because each ends in
		/// "pre". Any other name ending in "pre" matches as well.
		/// </summary>
		public static string ExitStream { get { return "*pre"; } }

		public static string RegisterDialog { get { return @"@"; } }

		public static string SearchActivator { get { return RegisterDialog; } }
		/// <summary>
		/// ClearMenuItem is the RegisterDialog marker followed by a dot.
		/// </summary>
		public static string ClearMenuItem { get { return SearchActivator + "."; } }

		/// <summary>
		/// string.EndsWith(string) is case-sensitive, so "Song.SHOW" returns false.
		/// </summary>
		public static bool InsertActivity( string path ) { return path.EndsWith( ImageQueue.pathAvailable ); }

		public static bool CloseFunction( string path )
		{
			// Each extension needs its own test: ".fxpre" does not end in ".pre", because the
			// character before "pre" is 'x', not '.'.
			return path.EndsWith( ImageQueue.parentVariable ) || path.EndsWith( ImageQueue.uriInitialized ) || path.EndsWith( ImageQueue.activeColor );
		}
		public static bool RebuildDialog( string path )
		{
			// True for a showfile or any of the three preset kinds.
			return ImageQueue.CloseFunction( path ) || ImageQueue.InsertActivity( path );
		}

		// [ClientConfiggy]\Inifiles
		public static string AddFile { get { return Path.Combine( CloneMenu, "IniFiles" ); } }

		// [ClientConfiggy]\ConfigFiles
		public static string RebuildConfig { get { return Path.Combine( CloneMenu, "ConfigFiles" ); } }

		// [ClientConfiggy]\Logfiles
		public static string BuildReference { get { return Path.Combine( CloneMenu, "LogFiles" ); } }

		// [ClientConfiggy]\LicenceFiles
		public static string AttachImage { get { return Path.Combine( CloneMenu, colorHeader ); } }

		// [ClientConfiggy]\Logfiles\currentrun
		public static string SplitProject { get { return Path.Combine( BuildReference, wrapper ); } }

		public static string DeployStream
		{
			get
			{
				// Broadcast keeps Ralvodor under Images, while other products keep it directly
				// under CopyStore.
				string folderName = (CurrentProductFileStructure == SymbolAttribute.Broadcast
					? @"Images\Ralvodor\"
					: "Ralvodor");

				// In the Broadcast case the trailing backslash of the folder name is kept in the
				// combined result.
				return Path.Combine( PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, folderName );
			}
		}

		/// <summary>
		/// These image folders are relative to the executable only and do not depend on
		/// CurrentProductFileStructure, so they do not throw under any layout.
		/// </summary>
		public static string LoadPartition { get { return Path.Combine( PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, @"Images\FX" ); } }
		public static string CleanAssistant { get { return Path.Combine( PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, @"Images\Automation" ); } }
		public static string BuildTextFile { get { return Path.Combine( PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, @"Images" ); } }
		public static string ExitTeltanex { get { return Path.Combine( PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, @"Images\IoSetup" ); } }
		public static string HideBuilder { get { return Path.Combine( PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, @"Images\StatusBar" ); } }
		public static string SelectTemplate { get { return Path.Combine( PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, @"Images\ManualRouting" ); } }
		public static string InsertCondition { get { return Path.Combine( PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, @"Images\Interop" ); } }
		public static string EnableOutline { get { return Path.Combine( PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, @"Images\ChannelStrip" ); } }
		public static string UpdateNode { get { return Path.Combine( PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, @"Images\ModalDialog" ); } }
		public static string OpenLine { get { return Path.Combine( PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, @"Images\Events" ); } }
		public static string UncheckFile { get { return Path.Combine( PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, @"Images\IoSetupRedundancy" ); } }
		public static string SplitDatabase { get { return Path.Combine( PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, @"Images\Buttons" ); } }
		/// <summary>
		/// QuoteVector and OrderImage sit next to the executable, while the user folders below go
		/// through OpenProcess and so throw under Tempest or NetworkIO.
		/// </summary>
		public static string QuoteVector { get { return Path.Combine( PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, companyShowfiles ); } }
		public static string TestConfig { get { return Path.Combine( OpenProcess, userShowfiles ); } }	// <drive>:\<disk space>\<product name>\<format-specific name>\showfiles
		public static string Unregister { get { return Path.Combine( OpenProcess, userTemplateShowfiles ); } }	// <drive>:\<disk space>\<product name>\<format-specific name>\showfiles
		public static string OrderImage { get { return Path.Combine( PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, companyPresets ); } }
		public static string DisposeStream { get { return Path.Combine( OpenProcess, userPresets ); } }
		public static string DetachOptions { get { return Path.Combine( OpenProcess, userImportExport ); } }
		public static string OpenAssistant { get { return Path.Combine( OpenProcess, userOfflineConfigFiles ); } }
		/// <summary>
		/// Returns DirectoryInfo of original path, if path was valid, or null, if argument path had invalid characters which cannot be corrected.
		/// </summary>
		/// <param name="path"></param>
		/// <param name="path2"></param>
		/// <param name="path3"></param>
		/// <param name="path4"></param>
		/// <returns></returns>
		public static DirectoryInfo FreeSolution(string path, string path2 = null, string path3 = null, string path4 = null)
		{
			try
			{
				// Path.Combine skips empty segments, so null optional arguments turn into "" and
				// drop out. For example, FreeSolution(root, "Logs") targets root\Logs. A null
				// first path makes Path.Combine throw ArgumentNullException, which the catch below
				// handles.
				var dir = new DirectoryInfo( Path.Combine( path, path2 ?? "", path3 ?? "", path4 ?? "" ) ); // returns same instance if path is good

				// Create also builds any missing parent folders. A directory that already exists
				// is left as it is.
				if ( false == dir.Exists )
					dir.Create();

				return dir;
			}
			catch ( Exception t )
			{
				// Any failure is written to the console and swallowed, whether it is an invalid
				// character, denied access or an IO error.
				Console.WriteLine( "CheckCreateDataDir FAILED creating directory from path:\"{0}\" path2:\"{1}\" path3:\"{2}\" path4:\"{3}\" {4}", path, path2, path3, path4, t );
			}
			// Reached only after an exception, so callers must check for null before using the
			// result.
			return null;
		}
	}
}
