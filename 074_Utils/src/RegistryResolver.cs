namespace PRIRORA.UtilsLib
{
    using System;
    using System.IO;

    using Options;

    using PRIRORA.UtilsLib;

    /// <summary>
    /// Resolves product-specific folders, file names and extensions from
    /// CurrentProductFileStructure, which the static constructor sets from Options and
    /// PrintReference can change later.
    /// </summary>
    public static class RegistryResolver
    {
        private const string CompanyFolder = "PRIRORA";

        private const string LiveFolder = "L500";

        private const string BroadcastFolder = "TempestBroadcast";

        private const string NetworkIoControllerFolder = "NetworkIOController";

        private const string NetworkIoUpdaterFolder = "NetworkIOUpdater";

        private const string XlDeskFirmwareUpdaterFolder = "XLDeskFirmwareUpdater";

        private const string ExercisesFolder = "Exercises";

        private const string GroupSnoopFolder = "GroupSnoop";

        private const string DanteDotNetTestFolder = "DanteDotNetTest";

        private const string ShowfileBackupFolder = "ShowfileBackup";

        private const string BackgroundFolder = "Background";

        private const string TempFolder = "Temp";

        private const string UserShowfilesFolder = "UserShowfiles";

        private const string UserTemplateShowfilesFolder = "UserTemplateShowfiles";

        private const string CompanyShowfilesFolder = "PRIRORAShowfiles";

        private const string UserPresetsFolder = "UserPresets";

        private const string UserImportExportFolder = "UserImportExport";

        private const string UserPatchFilesFolder = "UserPatchFiles";

        private const string UserOfflineConfigFilesFolder = "UserOfflineConfigFiles";

        private const string CompanyPresetsFolder = "PRIRORAPresets";

        /// <summary>
        /// File names and extensions below are public so callers can build paths and filters from
        /// them.
        /// </summary>
        public const string variableList = "PrjState.xml";

        public const string rootWindow = "Clients.dat";

        public const string nodeAvailable = "Info.xml";

        public const string currentUserData = "Notes.xml";

        public const string handlerCollection = "data";

        public const string parentQuery = "PathPresets";

        public const string previousAddress = "FXPresets";

        public const string userDataEnabled = "FXRackPresets";

        public const string keywordsHeader = "CurrentRun";

        public const string urlDisposed = ".show";

        public const string @lock = ".pre";

        public const string syncObjectDisposed = ".fxpre";

        public const string managerInitialized = ".fxrackpre";

        public const string variableLength = ".ini";

        public const string previousNames = ".cfg";

        public const string lastKeywords = ".csv";

        public const string childLog = ".html";

        public const string handlerLength = ".htm";

        public const string childNames = ".sslkey";

        public const string activeName = "LicenceFiles";

        public const string managerCount = "SNMP";

        /// <summary>
        /// The first matching Options flag wins, so the order of these checks decides the structure
        /// when more than one flag is set. With no flag set the structure is lockEnabled, which
        /// ProductFolder and ProductKey reject.
        /// </summary>
        static RegistryResolver()
        {
            if (Options.HasLiveFileStructure)
            {
                CurrentProductFileStructure = ProjectSerializer.lastOptions;
            }
            else if (Options.HasBroadcastFileStructure)
            {
                CurrentProductFileStructure = ProjectSerializer.lastWrapper;
            }
            else if (Options.HasDanteControllerFileStructure)
            {
                CurrentProductFileStructure = ProjectSerializer.windowHeader;
            }
            else if (Options.HasNetworkIoUpdaterFileStructure)
            {
                CurrentProductFileStructure = ProjectSerializer.variableCount;
            }
            else if (Options.HasXlDeskFirmwareUpdaterFileStructure)
            {
                CurrentProductFileStructure = ProjectSerializer.nextLock;
            }
            else if (Options.HasExercisesFileStructure)
            {
                CurrentProductFileStructure = ProjectSerializer.lastWindow;
            }
            else if (Options.HasGroupSnoopFileStructure)
            {
                CurrentProductFileStructure = ProjectSerializer.namesDisposed;
            }
            else if (Options.HasDanteDotNetTestFileStructure)
            {
                CurrentProductFileStructure = ProjectSerializer.font;
            }
            else
            {
                CurrentProductFileStructure = ProjectSerializer.lockEnabled;
            }
        }

        private enum StorageLocation
        {
            DataDrive,

            SystemDrive
        }

        /// <summary>
        /// Chosen on every read, so a change in ProcessUtil.IsOnAConsole moves all derived paths at
        /// once.
        /// </summary>
        private static StorageLocation CurrentStorageLocation => ProcessUtil.IsOnAConsole ? StorageLocation.DataDrive : StorageLocation.SystemDrive;

        /// <summary>
        /// The values are compared by name, except OpenStore, which also tests against 0, the value
        /// of currentData.
        /// </summary>
        public enum ProjectSerializer
        {
            currentData,

            lockEnabled,

            lastOptions,

            lastWrapper,

            windowHeader,

            variableCount,

            nextLock,

            lastWindow,

            namesDisposed,

            font
        }

        /// <summary>
        /// the product structure currently in use
        /// </summary>
        public static ProjectSerializer CurrentProductFileStructure { get; private set; }

        /// <summary>
        /// False for lockEnabled and for currentData (0); true for every other structure.
        /// </summary>
        public static bool OpenStore =>
            CurrentProductFileStructure != ProjectSerializer.lockEnabled && CurrentProductFileStructure != 0;

        // SUPPORT accepts a string passed by a UI element to set the file structure
        public static void PrintReference(string productName)
        {
            if (productName.Contains(LiveFolder) || productName.Contains("TempestLive"))
            {
                CurrentProductFileStructure = ProjectSerializer.lastOptions;
            }
            else if (productName.Contains(BroadcastFolder) || productName.Contains("SystemT"))
            {
                CurrentProductFileStructure = ProjectSerializer.lastWrapper;
            }
            else if (productName.Contains(NetworkIoControllerFolder))
            {
                CurrentProductFileStructure = ProjectSerializer.windowHeader;
            }
            else if (productName.Contains(NetworkIoUpdaterFolder))
            {
                CurrentProductFileStructure = ProjectSerializer.variableCount;
            }
            else if (productName.Contains(XlDeskFirmwareUpdaterFolder))
            {
                CurrentProductFileStructure = ProjectSerializer.nextLock;
            }
            else if (productName.Contains(ExercisesFolder))
            {
                CurrentProductFileStructure = ProjectSerializer.lastWindow;
            }
            else if (productName.Contains(GroupSnoopFolder))
            {
                CurrentProductFileStructure = ProjectSerializer.namesDisposed;
            }
            else if (productName.Contains(DanteDotNetTestFolder))
            {
                CurrentProductFileStructure = ProjectSerializer.font;
            }
            else
            {
                throw new InvalidOperationException($"Cannot set product file structure from product string: '{productName}'");
            }
        }

        private static string LocalAppDataRoot =>
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        /// <summary>
        /// The user and shared roots both point at the D: drive root when the data drive is in use.
        /// </summary>
        private static string DataDriveUserRoot => @"D:\";

        private static string ProgramDataRoot => @"C:\ProgramData";

        private static string DataDriveSharedRoot => @"D:\";

        /// <summary>
        /// User data goes under local application data on the system drive, otherwise under the
        /// data drive root.
        /// </summary>
        private static string UserDataRoot => CurrentStorageLocation == StorageLocation.SystemDrive ? LocalAppDataRoot : DataDriveUserRoot;

        public static string ReduceTeltanex => CurrentStorageLocation == StorageLocation.SystemDrive ? ProgramDataRoot : DataDriveSharedRoot;

        /// <summary>
        /// Throws for lockEnabled and currentData, so every path built on it throws for those
        /// structures too.
        /// </summary>
        private static string ProductFolder
        {
            get
            {
                switch (CurrentProductFileStructure)
                {
                    case ProjectSerializer.lastOptions:
                        return LiveFolder;

                    case ProjectSerializer.lastWrapper:
                        return BroadcastFolder;

                    case ProjectSerializer.windowHeader:
                        return NetworkIoControllerFolder;

                    case ProjectSerializer.variableCount:
                        return NetworkIoUpdaterFolder;

                    case ProjectSerializer.nextLock:
                        return XlDeskFirmwareUpdaterFolder;

                    case ProjectSerializer.lastWindow:
                        return ExercisesFolder;

                    case ProjectSerializer.namesDisposed:
                        return GroupSnoopFolder;

                    case ProjectSerializer.font:
                        return DanteDotNetTestFolder;

                    default:
                        throw new InvalidOperationException($"Unhandled current product file structure ({CurrentProductFileStructure}).");
                }
            }
        }

        /// <summary>
        /// Same as ProductFolder except the first two structures use short keys, so
        /// NavigatePartition differs from the folder path for them, for example PRIRORA\Live
        /// rather than PRIRORA\L500.
        /// </summary>
        private static string ProductKey
        {
            get
            {
                switch (CurrentProductFileStructure)
                {
                    case ProjectSerializer.lastOptions:
                        return "Live";

                    case ProjectSerializer.lastWrapper:
                        return "SystemT";

                    case ProjectSerializer.windowHeader:
                        return NetworkIoControllerFolder;

                    case ProjectSerializer.variableCount:
                        return NetworkIoUpdaterFolder;

                    case ProjectSerializer.nextLock:
                        return XlDeskFirmwareUpdaterFolder;

                    case ProjectSerializer.lastWindow:
                        return ExercisesFolder;

                    case ProjectSerializer.namesDisposed:
                        return GroupSnoopFolder;

                    case ProjectSerializer.font:
                        return DanteDotNetTestFolder;

                    default:
                        throw new InvalidOperationException($"Unhandled current product file structure ({CurrentProductFileStructure}).");
                }
            }
        }

        private static string CompanyProductFolder => Path.Combine(CompanyFolder, ProductFolder);

        /// <summary>
        /// Shared product folder, for example C:\ProgramData\PRIRORA\L500 on the system drive.
        /// </summary>
        public static string ProcessMethod => Path.Combine(ReduceTeltanex, CompanyProductFolder);

        public static string ListDialog => Path.Combine(UserDataRoot, CompanyProductFolder);

        public static string NavigatePartition => Path.Combine(CompanyFolder, ProductKey);

        /// <summary>
        /// Only the Live and Broadcast structures have an install directory; any other structure
        /// throws.
        /// </summary>
        public static string AttachView
        {
            get
            {
                if (CurrentProductFileStructure == ProjectSerializer.lastOptions)
                {
                    return @"C:\Program Files\PRIRORA\TempestLive\";
                }

                if (CurrentProductFileStructure == ProjectSerializer.lastWrapper)
                {
                    return @"C:\Program Files\PRIRORA\TempestBroadcast\";
                }

                throw new InvalidOperationException("No install directory defined for this product.");
            }
        }

        public static string FormatTeltanex => Path.Combine(ProcessMethod, ShowfileBackupFolder);

        public static string LoadPane => Path.Combine(FormatTeltanex, TempFolder);

        public static string FormatImage => Path.Combine(FormatTeltanex, BackgroundFolder);

        /// <summary>
        /// File filter built from the same text as urlDisposed.
        /// </summary>
        public static string CopyDrive => "*" + ".show";

        /// <summary>
        /// This filter matches any name ending in "pre", which also covers .fxpre and .fxrackpre.
        /// </summary>
        public static string RegisterPage => "*pre";

        public static string SelectBuilder => "@";

        public static string ClearDockingPane => SelectBuilder;

        public static string FormatDockingPane => SelectBuilder + ".";

        /// <summary>
        /// EndsWith here uses the current culture and is case-sensitive, so ".SHOW" does not match.
        /// </summary>
        public static bool UpdateLine(string fileName) => fileName.EndsWith(urlDisposed);

        public static bool DisposeProject(string fileName) => fileName.EndsWith(@lock) || fileName.EndsWith(syncObjectDisposed) || fileName.EndsWith(managerInitialized);

        public static bool OrderStore(string fileName) => DisposeProject(fileName) || UpdateLine(fileName);

        /// <summary>
        /// the path to the .ini files directory
        /// </summary>
        public static string UpdateStream => Path.Combine(ProcessMethod, "IniFiles");

        /// <summary>
        /// the path to the config files directory
        /// </summary>
        public static string ProcessMemory => Path.Combine(ProcessMethod, "ConfigFiles");

        public static string JoinVector => Path.Combine(ProcessMethod, "LogFiles");

        public static string IncreaseReference => Path.Combine(ProcessMethod, activeName);

        public static string RegisterPartition => Path.Combine(JoinVector, keywordsHeader);

        /// <summary>
        /// The Broadcast structure keeps these images under an Images subfolder; the others use a
        /// top-level Ralvodor folder.
        /// </summary>
        public static string BuildAssembly
        {
            get
            {
                string folder = CurrentProductFileStructure == ProjectSerializer.lastWrapper ? "Images\\Ralvodor\\" : "Ralvodor";
                return Path.Combine(ProcessUtil.ExecutableDirectory, folder);
            }
        }

        /// <summary>
        /// The FX images directory
        /// </summary>
        public static string TestAspect => Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\FX");

        /// <summary>
        /// The Automation images directory
        /// </summary>
        public static string ExtractConnection => Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\Automation");

        /// <summary>
        /// The Images directory
        /// </summary>
        public static string UncheckTextFile => Path.Combine(ProcessUtil.ExecutableDirectory, @"Images");

        /// <summary>
        /// The IO setup images directory
        /// </summary>
        public static string SaveBookmark => Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\IoSetup");

        /// <summary>
        /// The status bar images directory
        /// </summary>
        public static string ResolveMethod => Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\StatusBar");

        /// <summary>
        /// The ManualRouting images directory
        /// </summary>
        public static string ClearGroup => Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\ManualRouting");

        /// <summary>
        /// The Interop images directory
        /// </summary>
        public static string OrderPartition => Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\Interop");

        /// <summary>
        /// The channel strip images directory
        /// </summary>
        public static string GenerateToolbar => Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\ChannelStrip");

        /// <summary>
        /// The modal dialog images directory
        /// </summary>
        public static string GenerateWindow => Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\ModalDialog");

        /// <summary>
        /// The Events images directory
        /// </summary>
        public static string ReplaceBitmap => Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\Events");

        /// <summary>
        /// The IO setup redundancy images directory
        /// </summary>
        public static string LoadAddin => Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\IoSetupRedundancy");

        /// <summary>
        /// The Buttons images directory
        /// </summary>
        public static string SelectDialog => Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\Buttons");

        /// <summary>
        /// The showfile folder in the application data folder
        /// </summary>
        public static string InsertToolbar => Path.Combine(ProcessUtil.ExecutableDirectory, CompanyShowfilesFolder);

        /// <summary>
        /// The User Showfiles folder in the user data folder
        /// </summary>
        public static string InsertEmulator => Path.Combine(ListDialog, UserShowfilesFolder);

        /// <summary>
        /// The User Template Showfiles folder in the user data folder
        /// </summary>
        public static string DetachDomain => Path.Combine(ListDialog, UserTemplateShowfilesFolder);

        /// <summary>
        /// <para>
        /// The folder containing preset files in the application data folder. PRIRORA* is prefixed
        /// to avoid any conflict with third-party presets when multiple applications are installed.
        /// </para>
        /// </summary>
        public static string SearchAspect => Path.Combine(ProcessUtil.ExecutableDirectory, CompanyPresetsFolder);

        /// <summary>
        /// The User Presets folder in the user data folder
        /// </summary>
        public static string IncreasePackage => Path.Combine(ListDialog, UserPresetsFolder);

        /// <summary>
        /// The User Import/Export folder in the user data folder
        /// </summary>
        public static string QuoteQueue => Path.Combine(ListDialog, UserImportExportFolder);

        /// <summary>
        /// The User Patch Files folder in the user data folder
        /// </summary>
        public static string DisposeConnection => Path.Combine(ListDialog, UserPatchFilesFolder);

        /// <summary>
        /// The User Offline Config Files folder in the user data folder
        /// </summary>
        public static string CopyIcon => Path.Combine(ListDialog, UserOfflineConfigFilesFolder);

        /// <summary>
        /// tries to create the data directory
        /// </summary>
        /// <param name="basePath">
        /// the base directory
        /// </param>
        /// <param name="path2">
        /// The first optional sub path.
        /// </param>
        /// <param name="path3">
        /// The second optional sub path.
        /// </param>
        /// <param name="path4">
        /// The third optional sub path.
        /// </param>
        /// <returns>
        /// the data directory or null if it could not be created
        /// </returns>
        public static DirectoryInfo InsertDialog(
            string basePath,
            string path2 = null,
            string path3 = null,
            string path4 = null)
        {
            // Path.Combine ignores empty segments, so unused sub paths add nothing. Any failure,
            // including an invalid or null basePath, is logged and turned into a null return.
            try
            {
                DirectoryInfo directory = new DirectoryInfo(
                    Path.Combine(basePath,
                        path2 ?? "",
                        path3 ?? "",
                        path4 ?? ""));
                if (!directory.Exists)
                {
                    directory.Create();
                }

                return directory;
            }
            catch (Exception x)
            {
                Console.WriteLine(
                    "CheckCreateDataDir FAILED creating directory from path:\"{0}\" path2:\"{1}\" path3:\"{2}\" path4:\"{3}\" {4}",
                    basePath, path2, path3, path4, x);
                return null;
            }
        }
    }
}
