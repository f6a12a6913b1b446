using System;
using System.IO;
using System.Linq;
using System.Management;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
	/// <summary> 
	/// Sundry file names, folder names and paths that differ between products.
	/// </summary>
	public static class PathNames
		{
    private const string CommonAppDataName = "PRIRORA";
		private const string tempestLiveProgramDataName = "L500";
		private const string tempestBroadcastProgramDataName = "TempestBroadcast";
    private const string networkIoControllerName = "NetworkIOController";
    private const string dcnIoUpdaterPluginName = "NetworkIOUpdater";
    private const string channelFlipperPluginName = "XLDeskFirmwareUpdater";
		private const string exercisesProgramDataName = "Exercises";

		private const string showfileBackupRootName = "ShowfileBackup";
		private const string generalBackgroundOpsLogName = "Background";
		private const string tempSessionName = "Temp";

    private const string UserShowfilesName = "UserShowfiles";
    private const string PRIRORAShowfilesName = "PRIRORAShowfiles";
    private const string UserPresetsName = "UserPresets";
    private const string PRIRORAPresetsName = "PRIRORAPresets";

    /// <summary>Persisted. To save most recent preset. </summary>
    public const string CurrentPrjName = "PrjState.xml";

    //#############################################################################
    //########## The following are some standard filenames for each product.
    //#############################################################################
    public const string clientsDatName = "Clients.dat";
    public const string InfoXmlName = "Info.xml";
    public const string NotesXmlName = "Notes.xml";
    public const string DataFolderName = "data";
    public const string showfilePresetLabelName = "PathPresets";
    public const string ssaFilePresetLabelName = "FXPresets";
    public const string pluginRackPresetLabelName = "FXRackPresets";


    /// <summary>Persisted. To save most recent preset. </summary>
    public const string DefaultPresetTag = "CurrentRun";


    /// <summary>In Tempest, this is the default extention for loaded showfiles. </summary>
    public const string ShowfileExt = ".show";

    /// <summary>In Tempest, this is the default extention for presets.  </summary>
    public const string presetExt = ".pre";

    
    /// <summary>In Tempest, this is the default extention for fx presets. </summary>
    public const string fxPresetExt = ".fxpre";


    /// <summary>In Tempest, this is the default extention for fx rack presets. </summary>
    public const string fxRackPresetExt = ".fxrackpre";


    /// <summary> TXL session files.</summary>
    public const string iniFileExt = ".ini";

    /// <summary> General config files.</summary>
    public const string configFileExt = ".cfg";


    /// <summary>
    /// This comes from the options.
    /// </summary>
    static ProductFileStructure prodFileStructure;


    /// <summary>
    /// Pick the product file structure from the options.
    /// </summary>
    static PathNames()
    {
      // The first option found true wins, so this order decides the product when several are set.
      // If none is set the structure stays unspecified, and ProductName, ApplicationName and every
      // path built on them throw until FileStructure or SetProdFileStructure sets a product.
      if ( Options.Options.HasLiveFileStructure )
      {
        FileStructure = ProductFileStructure.tempestLive;
        return;
      }
      if ( Options.Options.HasBroadcastFileStructure )
      {
        FileStructure = ProductFileStructure.tempestBroadcast;
        return;
      }
      if ( Options.Options.HasDanteControllerFileStructure )
      {
        FileStructure = ProductFileStructure.dcnController;
        return;
      }
      if ( Options.Options.HasNetworkIoUpdaterFileStructure )
      {
        FileStructure = ProductFileStructure.dcnIoUpdaterPlugin;
        return;
      }
      if ( Options.Options.HasXlDeskFirmwareUpdaterFileStructure )
      {
        FileStructure = ProductFileStructure.channelFlipperPlugin;
        return;
      }
      if ( Options.Options.HasExercisesFileStructure )
      {
        FileStructure = ProductFileStructure.exercises;
        return;
      }
      FileStructure = ProductFileStructure.unspecified;
    }


    /// <summary> 
    /// Running in a console uses a different root than running in Windows.
    /// </summary>
    enum PathOS { console, windows }

    /// <summary>
    /// Read on every access, so each path property is recomputed per call and follows later changes
    /// to FileStructure.
    /// </summary>
    static PathOS PathBase
    {
      get
      {
        if ( ProcessUtil.IsOnAConsole )
          return PathOS.console;
        else
          return PathOS.windows;
      }
    }


    /// <summary>
    /// Accessor for the run-time configurable global setting.
    /// </summary>
    public static ProductFileStructure FileStructure
    {
      get { return prodFileStructure; }
      set { prodFileStructure = value; }
    }


		/// <summary>
		/// Set the product file structure from a string naming the product's storage.
		/// </summary>
		public static void SetProdFileStructure( string generalStorage )
		{
			// Ordinal, case-sensitive substring tests in this order, and the first match wins, so
			// a string holding both "L500" and "Exercises" selects tempestLive. A null string
			// throws NullReferenceException. An unmatched one throws and leaves FileStructure
			// unchanged.
			if ( generalStorage.Contains( tempestLiveProgramDataName ) ||
					 generalStorage.Contains( "TempestLive" ) )
				FileStructure = ProductFileStructure.tempestLive;

			else if ( generalStorage.Contains( tempestBroadcastProgramDataName ) ||
								generalStorage.Contains( "SystemT" ) )
				FileStructure = ProductFileStructure.tempestBroadcast;

			else if ( generalStorage.Contains( networkIoControllerName ) )
				FileStructure = ProductFileStructure.dcnController;

			else if ( generalStorage.Contains( dcnIoUpdaterPluginName ) )
				FileStructure = ProductFileStructure.dcnIoUpdaterPlugin;

			else if ( generalStorage.Contains( channelFlipperPluginName ) )
				FileStructure = ProductFileStructure.channelFlipperPlugin;

			else if ( generalStorage.Contains( exercisesProgramDataName ) )
				FileStructure = ProductFileStructure.exercises;
			
			else
			{
				throw new InvalidOperationException( "Cannot set product file structure from supplied string." );
			}
		}


    /// <summary>
    /// The user's local application data folder.
    /// </summary>
    static string SpecialFolderCategory
    {
      get =>  Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData );
    }
    /// <summary>
    /// ConsoleBase and ConsoleBasePath are the same root, so on a console the per-user and
    /// machine-wide paths coincide.
    /// </summary>
    static string ConsoleBase      => "D:\\";

    static string WindowsBasePath  => "C:\\ProgramData";
    static string ConsoleBasePath  => "D:\\";


    /// <summary>
    /// Root for the user's local files.
    /// </summary>
    static string PathRoot
    {
      get
      {
        // On Windows this is the per-user local application data folder, while WindowsRootPath is
        // machine-wide. On a console both are the D: drive root.
        if ( PathBase == PathOS.windows )
          return SpecialFolderCategory;
        else
          return ConsoleBase;
      }
    }


    /// <summary>
    /// See PathRoot. </summary>
    static string WindowsRootPath
    {
      get
      {
        // For tempestLive on Windows, ProgramDataRoot is C:\ProgramData\PRIRORA\L500, so LogPath
        // is ...\L500\LogFiles and TempPath is ...\L500\ShowfileBackup\Temp. On a console the same
        // paths start at D:\PRIRORA\L500.
        if ( PathBase == PathOS.windows )
          return WindowsBasePath;
        else
          return ConsoleBasePath;
      }
    }


    /// <summary>
    /// Product name portion of file path.
    /// </summary>
    static string ProductName
    {
      get
      {
        // Folder name under PRIRORA. none and unspecified reach the default and throw. Both
        // format arguments print the same value.
        switch ( FileStructure  )
        {
          case ProductFileStructure.tempestLive:
            return tempestLiveProgramDataName;

          case ProductFileStructure.tempestBroadcast:
            return tempestBroadcastProgramDataName;

          case ProductFileStructure.dcnController:
            return networkIoControllerName;

          case ProductFileStructure.dcnIoUpdaterPlugin:
            return dcnIoUpdaterPluginName;

          case ProductFileStructure.channelFlipperPlugin:
            return channelFlipperPluginName;

          case ProductFileStructure.exercises:
            return exercisesProgramDataName;


          default:
            throw new InvalidOperationException( string.Format( 
															"You must set a current product file structure ({0}, {1}).", 
															FileStructure, prodFileStructure ) );
        }
      }
    }


    /// <summary>
    /// Application name portion of file path.
    /// </summary>
    static string ApplicationName
		{
      get
      {
        // This differs from ProductName for most products. For example, tempestLive gives "Live"
        // here but "L500" there. Only exercises gives the same name in both.
        switch ( FileStructure )
        {
          case ProductFileStructure.tempestLive:
            return "Live";

          case ProductFileStructure.tempestBroadcast:
            return "SystemT";

          case ProductFileStructure.dcnController:
            return "NetworkIoController";

          case ProductFileStructure.dcnIoUpdaterPlugin:
            return "NetworkIoUpdater";

          case ProductFileStructure.channelFlipperPlugin:
            return "XlDeskFirmwareUpdater";

          case ProductFileStructure.exercises:
            return exercisesProgramDataName;

          default:
            throw new InvalidOperationException( string.Format(
              "You must set a current product file structure ({0}, {1}).",
              FileStructure, prodFileStructure ) );
        }
      }
    }


    /// <summary>
    /// Company and product portion of file path.
    /// </summary>
    static string PriroraProgRoot => Path.Combine( CommonAppDataName, ProductName );


    /// <summary>
    /// Product folder under the shared program data root.
    /// </summary>
    static string ProgramDataRoot => Path.Combine( WindowsRootPath, PriroraProgRoot );


    /// <summary>
    /// Get user's local path for initialization, configuration, log files.
    /// ".../PRIRORA/L500"
    /// </summary>
    public static string WritableRootLocalPath 
      => Path.Combine( PathRoot, PriroraProgRoot );


    /// <summary>
    /// Company and application portion of file path.
    /// </summary>
    public static string PriroraPathRoot => Path.Combine( CommonAppDataName, ApplicationName );


    /// <summary>
    /// Install directory of the product.
    /// </summary>
    public static string InstallPath
    {
      get
      {
        // Only the two Tempest products have an install folder. Every other structure throws.
        if ( FileStructure == ProductFileStructure.tempestLive )
          return "C:\\Program Files\\PRIRORA\\TempestLive\\";
        if ( FileStructure == ProductFileStructure.tempestBroadcast )
          return "C:\\Program Files\\PRIRORA\\TempestBroadcast\\";
        throw new InvalidOperationException( "No install directory defined for this product." );
      }
    }


    /// <summary>
    /// Full path to Showfile backup location.
    /// </summary>
    public static string ShowfileBackupPath => Path.Combine( ProgramDataRoot, showfileBackupRootName );


    /// <summary>
    /// Temporary session folder under the backup location.
    /// </summary>
    public static string TempPath => Path.Combine( ShowfileBackupPath, tempSessionName );


    /// <summary>
    /// Background operations folder under the backup location.
    /// </summary>
    public static string BackgroundPath => Path.Combine( ShowfileBackupPath,
                                                             generalBackgroundOpsLogName );


    /// <summary>
    /// Wildcard search pattern matching showfiles.
    /// </summary>
    public static string WildcardShowfile => "*" + ShowfileExt;


    /// <summary>
    /// Wildcard search pattern matching all preset file extentions.
    /// </summary>
    public static string WildcardPreset => "*pre";


    /// <summary>
    /// Wildcard search pattern matching most recent snapshot file.  
    /// </summary>
    public static string WildcardMostRecentSnapshot => "@";


    /// <summary>
    /// Wildcard search pattern matching most recent untitled file.
    /// </summary>
    public static string WildcardMostRecentUntitled => "@.";

 
    /// <summary>
    /// Return true if && only if supplied filename is a Showfile.
    /// </summary>
    public static bool IsShowfileFilename( string filename ) => filename.EndsWith( ShowfileExt );


    /// <summary>
    /// Returns true if && only if supplied filename is a preset, an fx preset or an fx rack preset file.
    /// </summary>
    public static bool IsPresetFilename( string filename ) => filename.EndsWith( presetExt )
																													 || filename.EndsWith( fxPresetExt )
																													 || filename.EndsWith( fxRackPresetExt );


    /// <summary>
    /// Returns true if && only if supplied filename is either a showfile or any sort of preset file.
    /// </summary>
    public static bool IsSessionFilename( string filename ) => IsPresetFilename( filename ) 
                                                              || IsShowfileFilename( filename );


    /// <summary>
    /// Folder for ini files.
    /// </summary>
    public static string IniPath => Path.Combine( ProgramDataRoot, "IniFiles" );


    /// <summary>
    /// Folder for config files.
    /// </summary>
    public static string ConfigPath => Path.Combine( ProgramDataRoot, "ConfigFiles" );


    /// <summary>
    /// Folder for log files.
    /// </summary>
    public static string LogPath => Path.Combine( ProgramDataRoot, "LogFiles" );


    /// <summary>
    /// Path to the current run's log.
    /// </summary>
    public static string SessionLogPath => Path.Combine( LogPath, DefaultPresetTag );


		/// <summary>
		/// Folder holding the Ralvodor images.
		/// </summary>
		public static string CheckIcon
		{
			get
			{
				// Only tempestBroadcast keeps these images under Images. Other products look in
				// Ralvodor directly beside the executable. The trailing separator makes no
				// difference to Path.Combine.
				string path = FileStructure == ProductFileStructure.tempestBroadcast 
										? @"Images\Ralvodor\" : "Ralvodor";

				return Path.Combine( ProcessUtil.ExecutableDirectory, path );
			}
		}


    /// <summary>
    /// Lift images from this folder.
    /// </summary>
    public static string FXImagesFolderName => Path.Combine( ProcessUtil.ExecutableDirectory, "Images\\FX" );


    /// <summary>
    /// Lift images from this folder.
    /// </summary>
    public static string AutomationImageLibraryImagesFolderName
      => Path.Combine( ProcessUtil.ExecutableDirectory, "Images\\Automation" );


    /// <summary>
    /// Lift images from this folder.
    /// </summary>
    public static string UIImagesFolderName  => Path.Combine( ProcessUtil.ExecutableDirectory, "Images" );


    /// <summary>
    /// Lift images from this folder.
    /// </summary>
    public static string IoSetupImagesFolderName
      => Path.Combine( ProcessUtil.ExecutableDirectory, "Images\\IoSetup" );


    /// <summary>
    /// Lift images from this folder.
    /// </summary>
    public static string StatusBarImagesFolderName  
      => Path.Combine( ProcessUtil.ExecutableDirectory, "Images\\StatusBar" );


    /// <summary>
    /// Lift images from this folder.
    /// </summary>
    public static string ManualRouteIconImagesFolderName
      => Path.Combine( ProcessUtil.ExecutableDirectory, "Images\\ManualRouting" );


    /// <summary>
    /// Lift images from this folder.
    /// </summary>
    public static string InteropImagesFolderName  
      => Path.Combine( ProcessUtil.ExecutableDirectory, "Images\\Interop" );


    /// <summary>
    /// Showfiles shipped with the product.
    /// </summary>
    public static string PriroraShowfilesPath => Path.Combine( ProcessUtil.ExecutableDirectory, PRIRORAShowfilesName );


    /// <summary>
    /// Showfiles of the user.
    /// </summary>
    public static string UserShowfilesPath => Path.Combine( WritableRootLocalPath, UserShowfilesName );


    /// <summary>
    /// Presets shipped with the product.
    /// </summary>
    public static string PriroraPresetsPath => Path.Combine( ProcessUtil.ExecutableDirectory, PRIRORAPresetsName );


    /// <summary>
    /// Presets of the user.
    /// </summary>
    public static string UserPresetsPath => Path.Combine( WritableRootLocalPath, UserPresetsName );


		/// <summary>
		/// Return DirectoryInfo for path created from supplied arguments, creating the directory if needed.
		/// Optional parts may be null.
		/// </summary>
		public static DirectoryInfo CheckCreateDataDir( string path1, 
																						string path2 = null, string path3 = null, string path4 = null )
		{
			try
			{
				// Null optional parts become empty strings, which Path.Combine skips. A rooted
				// later part replaces everything before it, so ("data", "C:\\x") gives "C:\\x".
				string pathToBe = Path.Combine( path1, path2 ?? "", path3 ?? "", path4 ?? "" );
				var dirInfo = new DirectoryInfo( pathToBe );
				// Create also makes any missing parent folders.
				if ( !dirInfo.Exists )
					dirInfo.Create();
				return dirInfo;
			}
			catch ( Exception ex )
			{
				// Any failure, including a null path1 or an invalid path, is written to the
				// console and becomes a null return, so callers must check for null.
				Console.WriteLine( "CheckCreateDataDir FAILED creating directory "
                          + "from path:\"{0}\" path2:\"{1}\" path3:\"{2}\" path4:\"{3}\" {4}", 
                          path1, path2, path3, path4, ex );
				return null;
			}
		}


    /// <summary>
    /// Whether paths are rooted for a console or for Windows.
    /// </summary>
    public enum ProductFileStructure
    {
      /// <summary>
      /// none and unspecified both name no product. ProductName and ApplicationName throw for
      /// either.
      /// </summary>
      none,
      unspecified,
      tempestLive,
      tempestBroadcast,
      dcnController,
      dcnIoUpdaterPlugin,
      channelFlipperPlugin,
      exercises,
    }
	}
}
