/*
 * Resolves the folders, file patterns and file extensions used by several products. A static
 * current product value, FormatQueue, is chosen in the static constructor from Options flags and
 * can be replaced from a product-name string. Most paths then combine a root, the company folder
 * and that product's folder. Roots depend on ProcessUtil.IsOnAConsole: a console uses D:\ for both
 * user and common data, while a PC uses the local application data folder and C:\ProgramData.
 * Image and factory folders sit under the executable's directory instead.
 */
using System;
using System.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    public static class PaneTokenStubLoader
    {
        private const string CompanyFolder = "PRIRORA";
        private const string LiveFolder = "L500";
        private const string BroadcastFolder = "TempestBroadcast";
        private const string NetworkIoControllerFolder = "NetworkIOController";
        private const string NetworkIoUpdaterFolder = "NetworkIOUpdater";
        private const string XlDeskFirmwareUpdaterFolder = "XLDeskFirmwareUpdater";
        private const string ExercisesFolder = "Exercises";
        private const string ShowfileBackupFolder = "ShowfileBackup";
        private const string BackgroundFolder = "Background";
        private const string TempFolder = "Temp";
        private const string UserShowfilesFolder = "UserShowfiles";
        private const string UserTemplateShowfilesFolder = "UserTemplateShowfiles";
        private const string FactoryShowfilesFolder = "PRIRORAShowfiles";
        private const string UserPresetsFolder = "UserPresets";
        private const string UserImportExportFolder = "UserImportExport";
        private const string FactoryPresetsFolder = "PRIRORAPresets";

        /// <summary>
        /// File names, folder names and extensions published for callers. The extension tests
        /// further down repeat the same literals rather than reading these constants.
        /// </summary>
        public const string keywordsPosition = "PrjState.xml";
        public const string rootWindow = "Clients.dat";
        public const string filterInitialized = "Info.xml";
        public const string uriToken = "Notes.xml";
        public const string handlerCollection = "data";
        public const string wrapperLength = "PathPresets";
        public const string nodePosition = "FXPresets";
        public const string userData = "FXRackPresets";
        public const string colorList = "CurrentRun";
        public const string nextFont = ".show";
        public const string syncObjectInitialized = ".pre";
        public const string lockSet = ".fxpre";
        public const string lastOptions = ".fxrackpre";
        public const string outputList = ".ini";
        public const string nextWrapper = ".cfg";
        public const string rootWrapper = ".csv";
        public const string childId = ".html";
        public const string outputInstance = ".htm";

        private enum DataLocation
        {
            Console = 0,
            Pc = 1
        }

        /// <summary>
        /// Only the values parentVersion through queryCache map to a product folder; urlList and
        /// cancelInitialized make ProductFolder and ProductShortName throw.
        /// </summary>
        public enum OutlineInvokerStubLoader
        {
            urlList = 0,
            cancelInitialized = 1,
            parentVersion,
            childUrl,
            userDataID,
            categoryID,
            keywordsCount,
            queryCache,
        };

        private static OutlineInvokerStubLoader currentFileStructure;

        static PaneTokenStubLoader()
        {
            // The first flag that is set wins, in this order. With no flag set the value is
            // cancelInitialized, which has no product folder, so product paths throw until
            // DetachBuilder or the FormatQueue setter picks a product.
            if (Options.Options.HasLiveFileStructure)
                FormatQueue = OutlineInvokerStubLoader.parentVersion;
            else if (Options.Options.HasBroadcastFileStructure)
                FormatQueue = OutlineInvokerStubLoader.childUrl;
            else if (Options.Options.HasDanteControllerFileStructure)
                FormatQueue = OutlineInvokerStubLoader.userDataID;
            else if (Options.Options.HasNetworkIoUpdaterFileStructure)
                FormatQueue = OutlineInvokerStubLoader.categoryID;
            else if (Options.Options.HasXlDeskFirmwareUpdaterFileStructure)
                FormatQueue = OutlineInvokerStubLoader.keywordsCount;
            else if (Options.Options.HasExercisesFileStructure)
                FormatQueue = OutlineInvokerStubLoader.queryCache;
            else
                FormatQueue = OutlineInvokerStubLoader.cancelInitialized;
        }

        /// <summary>
        /// This is an expression-bodied property, so the console check runs on every path lookup
        /// rather than once.
        /// </summary>
        private static DataLocation CurrentDataLocation => ProcessUtil.IsOnAConsole
            ? DataLocation.Console
            : DataLocation.Pc;

        /// <summary>
        /// The setter does not validate, so any enum value can be stored; an unmapped value
        /// surfaces only when a product path is read.
        /// </summary>
        public static OutlineInvokerStubLoader FormatQueue
        {
            get { return currentFileStructure; }
            set { currentFileStructure = value; }
        }

        public static void DetachBuilder(string productName)
        {
            // Matching is a case-sensitive substring test taken in this order, so a name
            // containing both L500 and TempestBroadcast selects parentVersion. For example,
            // "TempestLive" selects parentVersion. A name that matches nothing throws and leaves
            // the previous value in place.
            if (productName.Contains(LiveFolder) ||
                productName.Contains("TempestLive"))
                FormatQueue = OutlineInvokerStubLoader.parentVersion;
            else if (productName.Contains(BroadcastFolder) ||
                     productName.Contains("SystemT"))
                FormatQueue = OutlineInvokerStubLoader.childUrl;
            else if (productName.Contains(NetworkIoControllerFolder))
                FormatQueue = OutlineInvokerStubLoader.userDataID;
            else if (productName.Contains(NetworkIoUpdaterFolder))
                FormatQueue = OutlineInvokerStubLoader.categoryID;
            else if (productName.Contains(XlDeskFirmwareUpdaterFolder))
                FormatQueue = OutlineInvokerStubLoader.keywordsCount;
            else if (productName.Contains(ExercisesFolder))
                FormatQueue = OutlineInvokerStubLoader.queryCache;
            else
                throw new InvalidOperationException("Cannot set product file structure from supplied string.");
        }

        private static string PcUserDataRoot =>
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        private static string ConsoleUserDataRoot => @"D:\";
        private static string PcCommonDataRoot => @"C:\ProgramData";
        private static string ConsoleCommonDataRoot => @"D:\";

        /// <summary>
        /// On a console both this and CommonDataRoot are D:\, so the per-user and common product
        /// folders are the same directory there.
        /// </summary>
        private static string UserDataRoot
            => CurrentDataLocation == DataLocation.Console ? ConsoleUserDataRoot : PcUserDataRoot;

        private static string CommonDataRoot
            => CurrentDataLocation == DataLocation.Console ? ConsoleCommonDataRoot : PcCommonDataRoot;

        private static string ProductFolder
        {
            get
            {
                switch (FormatQueue)
                {
                    case OutlineInvokerStubLoader.parentVersion: return LiveFolder;
                    case OutlineInvokerStubLoader.childUrl: return BroadcastFolder;
                    case OutlineInvokerStubLoader.userDataID: return NetworkIoControllerFolder;
                    case OutlineInvokerStubLoader.categoryID: return NetworkIoUpdaterFolder;
                    case OutlineInvokerStubLoader.keywordsCount: return XlDeskFirmwareUpdaterFolder;
                    case OutlineInvokerStubLoader.queryCache: return ExercisesFolder;
                    default:
                        throw new InvalidOperationException($"You must set a current product file structure ({FormatQueue}, {currentFileStructure}).");
                }
            }
        }

        /// <summary>
        /// Differs from ProductFolder for some products: parentVersion uses the folder L500 but the
        /// short name Live, so CloneServer gives PRIRORA\Live.
        /// </summary>
        private static string ProductShortName
        {
            get
            {
                switch (FormatQueue)
                {
                    case OutlineInvokerStubLoader.parentVersion: return "Live";
                    case OutlineInvokerStubLoader.childUrl: return "SystemT";
                    case OutlineInvokerStubLoader.userDataID: return "NetworkIoController";
                    case OutlineInvokerStubLoader.categoryID: return "NetworkIoUpdater";
                    case OutlineInvokerStubLoader.keywordsCount: return "XlDeskFirmwareUpdater";
                    case OutlineInvokerStubLoader.queryCache: return "Exercises";
                    default:
                        throw new InvalidOperationException($"You must set a current product file structure ({FormatQueue}, {currentFileStructure}).");
                }
            }
        }

        /// <summary>
        /// A relative path such as PRIRORA\L500, which gets a root prefix in the properties below.
        /// </summary>
        private static string ProductPath => Path.Combine(CompanyFolder, ProductFolder);

        /// <summary>
        /// For parentVersion this is C:\ProgramData\PRIRORA\L500 on a PC and D:\PRIRORA\L500 on a
        /// console.
        /// </summary>
        private static string CommonProductPath => Path.Combine(CommonDataRoot, ProductPath);

        /// <summary>
        /// Per-user data root. For the Live product on a PC this gives
        /// %LOCALAPPDATA%\PRIRORA\L500.
        /// </summary>
        public static string ExtractQueue => Path.Combine(UserDataRoot, ProductPath);

        /// <summary>
        /// A relative path with no root prefix, built from the short name rather than the folder
        /// name.
        /// </summary>
        public static string CloneServer => Path.Combine(CompanyFolder, ProductShortName);

        /// <summary>
        /// Only parentVersion and childUrl have install folders; every other value throws.
        /// </summary>
        public static string ResolveDirectory
        {
            get
            {
                if (FormatQueue == OutlineInvokerStubLoader.parentVersion)
                    return @"C:\Program Files\PRIRORA\TempestLive\";
                if (FormatQueue == OutlineInvokerStubLoader.childUrl)
                    return @"C:\Program Files\PRIRORA\TempestBroadcast\";

                throw new InvalidOperationException(
                    "No install directory defined for this product.");
            }
        }

        /// <summary>
        /// Backup folder under the common product path; DetachDrive and DeleteSolution are its Temp
        /// and Background subfolders.
        /// </summary>
        public static string FindMenu => Path.Combine(CommonProductPath, ShowfileBackupFolder);

        public static string DetachDrive => Path.Combine(FindMenu, "Temp");

        public static string DeleteSolution =>
            Path.Combine(FindMenu, "Background");

        public static string OpenActivator => "*.show";

        /// <summary>
        /// The pattern ends in "pre", so one search covers .pre, .fxpre and .fxrackpre files.
        /// </summary>
        public static string CopyNetwork => "*pre";

        public static string DetachAction => "@";

        public static string RegisterSymbol => "@.";

        public static bool UpdateStream(string fileName)
        {
            // EndsWith with a string argument compares case-sensitively under the current culture,
            // so "Set.SHOW" is not matched.
            return fileName.EndsWith(".show");
        }

        public static bool SelectAction(string fileName)
        {
            return fileName.EndsWith(".pre") ||
                   fileName.EndsWith(".fxpre") ||
                   fileName.EndsWith(".fxrackpre");
        }

        public static bool ExitTreeNode(string fileName)
        {
            // True for showfiles and for any of the three preset extensions.
            return SelectAction(fileName) || UpdateStream(fileName);
        }

        /// <summary>
        /// The ini, config and log folders share the common product path, and InsertMenuItem nests
        /// CurrentRun inside LogFiles.
        /// </summary>
        public static string DisconnectImage => Path.Combine(CommonProductPath, "IniFiles");

        public static string SelectActivity => Path.Combine(CommonProductPath, "ConfigFiles");

        public static string OrderLine => Path.Combine(CommonProductPath, "LogFiles");

        public static string InsertMenuItem => Path.Combine(OrderLine, "CurrentRun");

        /// <summary>
        /// Broadcast keeps these images under Images\Ralvodor, while the other products keep them
        /// directly under Ralvodor.
        /// </summary>
        public static string DetachBitmap
        {
            get
            {
                // The childUrl result keeps a trailing backslash, while the result for other
                // products has none.
                var sep = FormatQueue == OutlineInvokerStubLoader.childUrl ? @"Images\Ralvodor\" : "Ralvodor";
                return Path.Combine(ProcessUtil.ExecutableDirectory, $@"{sep}");
            }
        }

        /// <summary>
        /// Like the other image folders, these depend only on the executable's directory, not on
        /// the current product or data location.
        /// </summary>
        public static string RebuildConfig =>
            Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\FX");

        public static string DisconnectSymbol =>
            Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\Automation");

        public static string InsertConfig => Path.Combine(ProcessUtil.ExecutableDirectory, "Images");

        public static string SearchComponent =>
            Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\IoSetup");

        public static string RemoveSymbol =>
            Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\StatusBar");

        public static string UncheckReference =>
            Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\ManualRouting");

        public static string UnregisterDomain =>
            Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\Interop");

        public static string RegisterQueue =>
            Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\ChannelStrip");

        /// <summary>
        /// Factory showfiles and presets live beside the executable, while the user showfile,
        /// template, preset and import/export folders below sit under the per-user product root
        /// ExtractQueue.
        /// </summary>
        public static string CleanPane => Path.Combine(ProcessUtil.ExecutableDirectory, FactoryShowfilesFolder);

        public static string BatchBuildProject => Path.Combine(ExtractQueue, UserShowfilesFolder);

        public static string IncreaseProcess => Path.Combine(ExtractQueue, UserTemplateShowfilesFolder);

        public static string SortNetwork =>
            Path.Combine(ProcessUtil.ExecutableDirectory, FactoryPresetsFolder);

        public static string FindAddin => Path.Combine(ExtractQueue, UserPresetsFolder);

        public static string DisposeDatabase
            => Path.Combine(ExtractQueue, UserImportExportFolder);

        // helper function to create specific folders in the user's Data folder.
        // Call once, will provide a DirectoryInfo that can be cached and reused
        public static DirectoryInfo ToggleConfig(string path, string path2 = null,
            string path3 = null,
            string path4 = null)
        {
            try
            {
                // Null parts become empty strings because Path.Combine throws on null but skips
                // empty segments; a rooted later part replaces everything before it.
                // ToggleConfig(ExtractQueue, "UserPresets") and ToggleConfig(FindAddin) give the
                // same folder.
                string createPath = Path.Combine(path, path2 ?? "", path3 ?? "", path4 ?? "");
                DirectoryInfo ret = new DirectoryInfo(createPath);

                if (!ret.Exists)
                    ret.Create();

                return ret;
            }
            catch (Exception ex)
            {
                // Any failure, such as invalid characters or denied access, is only logged and
                // null is returned, so callers must check for null before using the result.
                Console.WriteLine(
                    "CheckCreateDataDir FAILED creating directory from path:\"{0}\" path2:\"{1}\" path3:\"{2}\" path4:\"{3}\" {4}",
                    path, path2, path3, path4, ex);
                return null;
            }
        }
    }
}
