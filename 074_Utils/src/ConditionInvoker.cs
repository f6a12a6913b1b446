/*
 * Resolves the directories and file names used by the current product. A single shared product
 * value, `AddResource`, is chosen by the static constructor from `Options` flags and can be
 * replaced later through `ClearPage`. Paths are built as root + "PRIRORA" + product folder. The
 * root depends on `ProcessUtil.IsOnAConsole`: the D: drive on a console, otherwise per-user local
 * app data or C:\ProgramData. Any path that needs a product folder throws
 * `InvalidOperationException` while the value is `currentCategory` or `generatorHeader`, and
 * `generatorHeader` is the constructor's fallback. The file-name constants and extension tests at
 * the end are independent of that state.
 */
namespace PRIRORA.UtilsLib
{
    using System;
    using System.IO;

    public static partial class ConditionInvoker
    {
        /// <summary>
        /// First segment below every root; the product folder is nested beneath it.
        /// </summary>
        private const string CompanyDirectory = "PRIRORA";
        private const string LiveDirectory = "L500";
        private const string BroadcastDirectory = "TempestBroadcast";
        private const string NetworkIoControllerDirectory = "NetworkIOController";
        private const string NetworkIoUpdaterDirectory = "NetworkIOUpdater";
        private const string XlDeskFirmwareUpdaterDirectory = "XLDeskFirmwareUpdater";
        private const string ExercisesDirectory = "Exercises";
        private const string GroupSnoopDirectory = "GroupSnoop";
        private const string ShowfileBackup = "ShowfileBackup";
        private const string Background = "Background";
        private const string Temp = "Temp";
        private const string UserShowfiles = "UserShowfiles";
        private const string UserTemplateShowfiles = "UserTemplateShowfiles";
        private const string PRIRORAShowfiles = "PRIRORAShowfiles";
        private const string UserPresets = "UserPresets";
        private const string UserImportExport = "UserImportExport";
        private const string UserOfflineConfigFiles = "UserOfflineConfigFiles";
        private const string PRIRORAPresets = "PRIRORAPresets";

        /// <summary>
        /// Static state shared by every path property; reads and writes are not synchronised.
        /// </summary>
        private static PathQueue currentFileStructure;

        /// <summary>
        /// Selects which pair of roots, user and application, the path properties combine with.
        /// </summary>
        private enum StorageLocation
        {
            DataDrive, SystemDrive
        }

        /// <summary>
        /// Only seven members map to a product folder; `currentCategory` and `generatorHeader` hit
        /// the throwing default branches below.
        /// </summary>
        public enum PathQueue
        {
            currentCategory, generatorHeader, filterInitialized, firstUserData, pathDisposed, optionsCache, fontEnabled, categoryEnabled, activeName
        }

        /// <summary>
        /// Flags are tested in order and the first true one wins, so Live takes precedence over
        /// Broadcast if both are set.
        /// </summary>
        static ConditionInvoker()
        {
            if (Options.Options.HasLiveFileStructure)
                AddResource = PathQueue.filterInitialized;
            else if (Options.Options.HasBroadcastFileStructure)
                AddResource = PathQueue.firstUserData;
            else if (Options.Options.HasDanteControllerFileStructure)
                AddResource = PathQueue.pathDisposed;
            else if (Options.Options.HasNetworkIoUpdaterFileStructure)
                AddResource = PathQueue.optionsCache;
            else if (Options.Options.HasXlDeskFirmwareUpdaterFileStructure)
                AddResource = PathQueue.fontEnabled;
            else if (Options.Options.HasExercisesFileStructure)
                AddResource = PathQueue.categoryEnabled;
            else if (Options.Options.HasGroupSnoopFileStructure)
                AddResource = PathQueue.activeName;
            else
                AddResource = PathQueue.generatorHeader;
        }

        /// <summary>
        /// When ProcessUtil.IsOnAConsole is true, the data-drive roots are used. Otherwise per-user
        /// and ProgramData locations are used.
        /// </summary>
        static StorageLocation CurrentStorage { get { return ProcessUtil.IsOnAConsole ? StorageLocation.DataDrive : StorageLocation.SystemDrive; } }

        /// <summary>
        /// The setter accepts any value, including the unmapped ones, so an invalid choice only
        /// surfaces when a path is read.
        /// </summary>
        public static PathQueue AddResource
        {
            get { return currentFileStructure; }
            set
            {
                currentFileStructure = value;
            }
        }

        /// <summary>
        /// Matching uses case-sensitive substring tests in this order. For example, "TempestLive
        /// SystemT" selects Live because it is tested first. A null `productName` throws before any
        /// test. An unmatched string throws and leaves `AddResource` unchanged.
        /// </summary>
        public static void ClearPage(string productName)
        {
            if (productName.Contains(LiveDirectory) || productName.Contains("TempestLive"))
                AddResource = PathQueue.filterInitialized;
            else if (productName.Contains(BroadcastDirectory) || productName.Contains("SystemT"))
                AddResource = PathQueue.firstUserData;
            else if (productName.Contains(NetworkIoControllerDirectory))
                AddResource = PathQueue.pathDisposed;
            else if (productName.Contains(NetworkIoUpdaterDirectory))
                AddResource = PathQueue.optionsCache;
            else if (productName.Contains(XlDeskFirmwareUpdaterDirectory))
                AddResource = PathQueue.fontEnabled;
            else if (productName.Contains(ExercisesDirectory))
                AddResource = PathQueue.categoryEnabled;
            else if (productName.Contains(GroupSnoopDirectory))
                AddResource = PathQueue.activeName;
            else
                throw new InvalidOperationException(string.Format("Cannot set product file structure from product string: '{0}'", productName));
        }

        #region Directory

        /// <summary>
        /// Per-user local application data, used for user files when not on a console.
        /// </summary>
        private static string LocalAppDataDirectory { get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData); } }

        /// <summary>
        /// D drive's root.
        /// </summary>
        private static string UserDataDriveRoot { get { return "D:\\"; } }
        /// <summary>
        /// C drive's ProgramData folder.
        /// </summary>
        private static string ProgramDataDirectory { get { return "C:\\ProgramData"; } }
        /// <summary>
        /// Same root as `UserDataDriveRoot`, so on a console user and application directories both
        /// resolve to D:\PRIRORA\&lt;product&gt;.
        /// </summary>
        private static string AppDataDriveRoot { get { return "D:\\"; } }

        /// <summary>
        /// Example: for Live on a console, `SplitActivity` is D:\PRIRORA\L500; otherwise it is
        /// &lt;LocalApplicationData&gt;\PRIRORA\L500.
        /// </summary>
        private static string UserRootDirectory { get { return CurrentStorage == StorageLocation.DataDrive ? UserDataDriveRoot : LocalAppDataDirectory; } }

        private static string AppRootDirectory { get { return CurrentStorage == StorageLocation.DataDrive ? AppDataDriveRoot : ProgramDataDirectory; } }

        /// <summary>
        /// Folder name on disk, which can differ from `ProductName`: Live uses "L500" here but
        /// "Live" there, while Exercises and GroupSnoop are the same in both.
        /// </summary>
        private static string ProductDirectoryName
        {
            get
            {
                switch (AddResource)
                {
                    case PathQueue.filterInitialized: return LiveDirectory;
                    case PathQueue.firstUserData: return BroadcastDirectory;
                    case PathQueue.pathDisposed: return NetworkIoControllerDirectory;
                    case PathQueue.optionsCache: return NetworkIoUpdaterDirectory;
                    case PathQueue.fontEnabled: return XlDeskFirmwareUpdaterDirectory;
                    case PathQueue.categoryEnabled: return ExercisesDirectory;
                    case PathQueue.activeName: return GroupSnoopDirectory;
                    // `AddResource` and `currentFileStructure` are the same value, so the message
                    // shows it twice.
                    default: throw new InvalidOperationException(string.Format("You must set a current product file structure ({0}, {1}).", AddResource, currentFileStructure));
                }
            }
        }

        /// <summary>
        /// Used only by `ProcessSolution`, giving a relative name rather than a disk folder.
        /// </summary>
        private static string ProductName
        {
            get
            {
                switch (AddResource)
                {
                    case PathQueue.filterInitialized: return "Live";
                    case PathQueue.firstUserData: return "SystemT";
                    case PathQueue.pathDisposed: return "NetworkIoController";
                    case PathQueue.optionsCache: return "NetworkIoUpdater";
                    case PathQueue.fontEnabled: return "XlDeskFirmwareUpdater";
                    case PathQueue.categoryEnabled: return ExercisesDirectory;
                    case PathQueue.activeName: return GroupSnoopDirectory;
                    default: throw new InvalidOperationException(string.Format("You must set a current product file structure ({0}, {1}).", AddResource, currentFileStructure));
                }
            }
        }

        private static string CompanyProductDirectory
        {
            get { return Path.Combine(CompanyDirectory, ProductDirectoryName); }
        }

        /// <summary>
        /// Example: Broadcast off a console gives C:\ProgramData\PRIRORA\TempestBroadcast.
        /// </summary>
        private static string AppDataDirectory
        {
            get { return Path.Combine(AppRootDirectory, CompanyProductDirectory); }
        }

        public static string SplitActivity
        {
            get { return Path.Combine(UserRootDirectory, CompanyProductDirectory); }
        }

        /// <summary>
        /// Relative path with no root, e.g. "PRIRORA\Live" for Live.
        /// </summary>
        public static string ProcessSolution
        {
            get { return Path.Combine(CompanyDirectory, ProductName); }
        }

        /// <summary>
        /// Only Live and Broadcast have an install path; Live installs under "TempestLive", not its
        /// "L500" data folder name.
        /// </summary>
        public static string UncheckDeployment
        {
            get
            {
                if (AddResource == PathQueue.filterInitialized) return @"C:\Program Files\PRIRORA\TempestLive\";
                if (AddResource == PathQueue.firstUserData) return @"C:\Program Files\PRIRORA\TempestBroadcast\";
                throw new InvalidOperationException("No install directory defined for this product.");
            }
        }

        public static string BuildReference
        {
            // Backup folder under the application data directory, e.g.
            // C:\ProgramData\PRIRORA\L500\ShowfileBackup off a console.
            get { return Path.Combine(AppDataDirectory, ShowfileBackup); }
        }

        public static string OpenConfig
        {
            // `OpenConfig` and `CopyWindow` nest one level deeper, under the backup folder.
            get { return Path.Combine(BuildReference, Temp); }
        }

        public static string CopyWindow
        {
            get { return Path.Combine(BuildReference, Background); }
        }
        #endregion

        #region Files

        #region File Extensions
        public const string optionsToken = "PrjState.xml";
        public const string generatorDisposed = "Clients.dat";
        public const string wrapperPosition = "Info.xml";
        public const string keywordsHandle = "Notes.xml";

        public const string currentTimer = "data";
        public const string colorCount = "PathPresets";
        public const string variableMap = "FXPresets";
        public const string generatorPosition = "FXRackPresets";
        public const string filterList = "CurrentRun";

        /// <summary>
        /// Builds the search pattern "*.show" from `parentNode`.
        /// </summary>
        public static string UnregisterImage { get { return "*" + parentNode; } }
        /// <summary>
        /// "*pre" matches names ending in ".pre", ".fxpre" or ".fxrackpre", since all three end in
        /// "pre".
        /// </summary>
        public static string CleanProcess { get { return "*pre"; } }

        #endregion

        #region Bookmarks
        public static string ProcessBookmark { get { return "@"; } }
        public static string ListAssistant { get { return ProcessBookmark; } }
        /// <summary>
        /// Evaluates to "@.".
        /// </summary>
        public static string FormatMemory { get { return ProcessBookmark + "."; } }
        #endregion

        public const string parentNode = ".show";
        public const string addressToken = ".pre";
        public const string syncObjectToken = ".fxpre";
        public const string generatorSet = ".fxrackpre";
        public const string syncObjectHeader = ".ini";
        public const string cancelMap = ".cfg";
        public const string syncObjectAvailable = ".csv";

        public const string urlInstance = ".html";
        public const string captionHeader = ".htm";

        public static bool SortAddin(string fileName)
        {
            // Case-sensitive suffix test, so "a.SHOW" is rejected; a null name throws.
            return fileName.EndsWith(parentNode);
        }

        public static bool CloseAspect(string fileName)
        {
            // Each extension needs its own test because ".fxpre" and ".fxrackpre" do not end with
            // ".pre" (the character before "pre" differs).
            return fileName.EndsWith(addressToken) || fileName.EndsWith(syncObjectToken) || fileName.EndsWith(generatorSet);
        }

        public static bool DisableServer(string fileName)
        {
            // True for any show file or any of the three preset extensions.
            return CloseAspect(fileName) || SortAddin(fileName);
        }
        #endregion
    }
}
