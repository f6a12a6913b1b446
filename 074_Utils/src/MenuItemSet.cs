/*
 * Keeps the current product in one static value and derives the product-specific folders from it.
 * The static constructor picks that value from the Options.Options flags, and SplitActivator can
 * replace it later from a product name. The path properties read it on every access, so a change
 * takes effect at once. Per-user and shared roots also depend on ProcessUtil.IsOnAConsole, image
 * and preset folders hang off ProcessUtil.ExecutableDirectory, and JoinConnection creates a folder
 * on disk. Paths that need a product folder throw while the value is Unknown or TempestStandalone.
 */
using System;
using System.IO;
using JetBrains.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    [UsedImplicitly]
    public static class MenuItemSet
    {
        public enum DockingPaneInfo
        {
            Unknown = 0,
            TempestStandalone,
            TempestLive,
            TempestBroadcast,
            NetworkIoController,
            NetworkIoUpdater,
            XLDeskFirmwareUpdater,
            Exercises
        }

        /// <summary>
        /// Shared by every caller in the process and written without a lock, so a set from one
        /// thread changes the paths every other thread builds.
        /// </summary>
        static DockingPaneInfo currentFileStructure;

        public static DockingPaneInfo SelectFile
        {
            get { return currentFileStructure; }
            set { currentFileStructure = value; }
        }

        static MenuItemSet ()
        {
            // The flags are tested in this order and the first true one wins. When none is set the
            // product is TempestStandalone, for which the product-folder paths below throw.
            if (Options.Options.HasLiveFileStructure)
            {
                SelectFile = DockingPaneInfo.TempestLive;
            }
            else if (Options.Options.HasBroadcastFileStructure)
            {
                SelectFile = DockingPaneInfo.TempestBroadcast;
            }
            else if (Options.Options.HasDanteControllerFileStructure)
            {
                SelectFile = DockingPaneInfo.NetworkIoController;
            }
            else if (Options.Options.HasNetworkIoUpdaterFileStructure)
            {
                SelectFile = DockingPaneInfo.NetworkIoUpdater;
            }
            else if (Options.Options.HasXlDeskFirmwareUpdaterFileStructure)
            {
                SelectFile = DockingPaneInfo.XLDeskFirmwareUpdater;
            }
            else if (Options.Options.HasExercisesFileStructure)
            {
                SelectFile = DockingPaneInfo.Exercises;
            }
            else
            {
                SelectFile = DockingPaneInfo.TempestStandalone;
            }
        }

        public static void SplitActivator(string productName)
        {
            // Matching is an ordinal, case-sensitive substring test, tried in this order, so a
            // name holding both "L500" and "SystemT" selects TempestLive.
            if (productName.Contains(LiveFolder) || productName.Contains("TempestLive"))
            {
                SelectFile = DockingPaneInfo.TempestLive;
            }
            else if (productName.Contains(BroadcastFolder) || productName.Contains("SystemT"))
            {
                SelectFile = DockingPaneInfo.TempestBroadcast;
            }
            else if (productName.Contains(NetworkIoControllerFolder))
            {
                SelectFile = DockingPaneInfo.NetworkIoController;
            }
            else if (productName.Contains(NetworkIoUpdaterFolder))
            {
                SelectFile = DockingPaneInfo.NetworkIoUpdater;
            }
            else if (productName.Contains(XlDeskFirmwareUpdaterFolder))
            {
                SelectFile = DockingPaneInfo.XLDeskFirmwareUpdater;
            }
            else if (productName.Contains(ExercisesFolder))
            {
                SelectFile = DockingPaneInfo.Exercises;
            }
            else
            {
                // On no match the exception leaves the current product unchanged.
                throw new InvalidOperationException("Cannot set product file structure from supplied string.");
            }
        }

        enum DataLocation
        {
            DataDrive,
            LocalMachine
        }

        /// <summary>
        /// ProcessUtil.IsOnAConsole decides whether per-user and shared data go to the data
        /// drive or to the local machine folders.
        /// </summary>
        static DataLocation CurrentDataLocation
        {
            get { return ProcessUtil.IsOnAConsole ? DataLocation.DataDrive : DataLocation.LocalMachine; }
        }

        /// <summary>
        /// This is the folder name under PRIRORA for the current product, e.g. TempestLive gives
        /// "L500". It throws for Unknown and TempestStandalone, so every path built from it throws
        /// for those too.
        /// </summary>
        static string ProductFolder
        {
            get
            {
                // The default branch comes first but still only catches values without a case,
                // namely Unknown and TempestStandalone.
                switch (SelectFile)
                {
                    default:
                        throw new InvalidOperationException($"You must set a current product file structure ({SelectFile}, {currentFileStructure}).");
                    case DockingPaneInfo.TempestLive:
                        return LiveFolder;

                    case DockingPaneInfo.TempestBroadcast:
                        return BroadcastFolder;

                    case DockingPaneInfo.NetworkIoController:
                        return NetworkIoControllerFolder;

                    case DockingPaneInfo.NetworkIoUpdater:
                        return NetworkIoUpdaterFolder;

                    case DockingPaneInfo.XLDeskFirmwareUpdater:
                        return XlDeskFirmwareUpdaterFolder;

                    case DockingPaneInfo.Exercises:
                        return ExercisesFolder;
                }
            }
        }

        static string ProductShortName
        {
            get
            {
                switch (SelectFile)
                {
                    default:
                        throw new InvalidOperationException($"You must set a current product file structure ({SelectFile}, {currentFileStructure}).");
                    case DockingPaneInfo.TempestLive:
                        // Short names differ from folder names for some products: TempestLive
                        // gives "Live" here but "L500" as its folder.
                        return "Live";

                    case DockingPaneInfo.TempestBroadcast:
                        return "SystemT";

                    case DockingPaneInfo.NetworkIoController:
                        return "NetworkIoController";

                    case DockingPaneInfo.NetworkIoUpdater:
                        return "NetworkIoUpdater";

                    case DockingPaneInfo.XLDeskFirmwareUpdater:
                        return "XlDeskFirmwareUpdater";

                    case DockingPaneInfo.Exercises:
                        return ExercisesFolder;
                }
            }
        }

        static string LocalAppDataDirectory
        {
            // Resolved per user, so on a local machine each account gets its own per-user product
            // root.
            get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData); }
        }

        /// <summary>
        /// Drive letters are fixed here, so the data drive is D:\ on every machine.
        /// </summary>
        static string DataDrive => @"D:\";
        static string ProgramDataDirectory => @"C:\ProgramData";
        static string SharedDataDrive => @"D:\";
        /// <summary>
        /// On a console both roots are D:\. On a local machine per-user data goes to local
        /// application data and shared data to C:\ProgramData.
        /// </summary>
        static string UserDataRoot => CurrentDataLocation == DataLocation.DataDrive ? MenuItemSet.DataDrive : MenuItemSet.LocalAppDataDirectory;
        static string SharedDataRoot => CurrentDataLocation == DataLocation.LocalMachine ? MenuItemSet.ProgramDataDirectory : MenuItemSet.SharedDataDrive;
        /// <summary>
        /// Relative path such as PRIRORA\L500; the roots above anchor it.
        /// </summary>
        static string ProductPath => Path.Combine(PriroraFolder, ProductFolder);
        /// <summary>
        /// Example for TempestLive on the local machine: C:\ProgramData\PRIRORA\L500.
        /// </summary>
        static string SharedProductDirectory => Path.Combine(SharedDataRoot, ProductPath);
        public const string keywordsInstance = "PrjState.xml";
        public const string lockInstance = "Clients.dat";
        public const string categoryInitialized = "Info.xml";
        public const string reasonPosition = "Notes.xml";
        public const string messageDisposed = "data";
        public const string childKeywords = "PathPresets";
        public const string wrapperSet = "FXPresets";
        public const string lastOutput = "FXRackPresets";
        public const string parentTimer = "CurrentRun";

        /// <summary>
        /// This is the per-user product root, e.g. D:\PRIRORA\L500 on the data drive.
        /// </summary>
        public static string DetachComponent => Path.Combine(MenuItemSet.UserDataRoot, MenuItemSet.ProductPath);
        /// <summary>
        /// This path is relative (PRIRORA\Live) and is not rooted at any drive.
        /// </summary>
        public static string UncheckClient => Path.Combine(PriroraFolder, MenuItemSet.ProductShortName);

        public static string CloneProject
        {
            get
            {
                // Only TempestLive and TempestBroadcast have an install folder; each other product
                // throws, and both results end in a separator.
                if (SelectFile == DockingPaneInfo.TempestLive)
                {
                    return @"C:\Program Files\PRIRORA\TempestLive\";
                }

                if (SelectFile == DockingPaneInfo.TempestBroadcast)
                {
                    return @"C:\Program Files\PRIRORA\TempestBroadcast\";
                }

                throw new InvalidOperationException("No install directory defined for this product.");
            }
        }

        /// <summary>
        /// Continuing the earlier example, backups go to
        /// C:\ProgramData\PRIRORA\L500\ShowfileBackup, with Temp and Background beneath it.
        /// </summary>
        public static string SelectEditor => Path.Combine(MenuItemSet.SharedProductDirectory, ShowfileBackupFolder);
        public static string BuildImage => Path.Combine(MenuItemSet.SelectEditor, "Temp");
        public static string TestFile => Path.Combine(MenuItemSet.SelectEditor, "Background");
        /// <summary>
        /// Extensions include the leading dot, which the EndsWith tests below rely on.
        /// </summary>
        public const string rootGenerator = ".show";
        public const string handlerEnabled = ".pre";
        public const string sessionList = ".fxpre";
        public const string currentName = ".fxrackpre";
        public const string managerAvailable = ".ini";
        public const string syncObjectPosition = ".cfg";
        public const string wrapperList = ".csv";
        public const string versionInstance = ".html";
        public const string dataID = ".htm";
        /// <summary>
        /// "*.show" is a search pattern for show files.
        /// </summary>
        public static string ConnectAddin => "*" + rootGenerator;
        /// <summary>
        /// "*pre" matches all three preset extensions at once, since .pre, .fxpre and .fxrackpre
        /// all end in "pre".
        /// </summary>
        public static string UncheckCondition => "*pre";
        public static string Reduce => "@";
        public static string DisableDeployment => Reduce + ".";

        public static bool EnableMenuItem(string fileName)
        {
            // EndsWith(string) compares culture-sensitively and case-sensitively, so "A.SHOW" does
            // not match.
            return fileName.EndsWith(rootGenerator);
        }

        public static bool FreeTemplate(string fileName)
        {
            // Each extension is tested separately because ".fxpre" and ".fxrackpre" do not end in
            // ".pre".
            return fileName.EndsWith(handlerEnabled) || fileName.EndsWith(sessionList) || fileName.EndsWith(currentName);
        }

        public static bool ToggleConfig(string fileName)
        {
            // True for a show file or any of the three preset kinds.
            return FreeTemplate(fileName) || EnableMenuItem(fileName);
        }

        /// <summary>
        /// Ini, config and log folders sit under the shared product directory, so they throw
        /// without a product folder.
        /// </summary>
        public static string CheckPane => Path.Combine(MenuItemSet.SharedProductDirectory, "IniFiles");
        public static string AttachFunction => Path.Combine(MenuItemSet.SharedProductDirectory, "ConfigFiles");
        public static string BatchBuildPartition => Path.Combine(MenuItemSet.SharedProductDirectory, "LogFiles");
        /// <summary>
        /// Log files of the current run, e.g. C:\ProgramData\PRIRORA\L500\LogFiles\CurrentRun.
        /// </summary>
        public static string PublishVector => Path.Combine(MenuItemSet.BatchBuildPartition, MenuItemSet.parentTimer);

        public static string ExtractBookmark
        {
            get
            {
                // For Broadcast the icons sit under Images and keep a trailing separator. Other
                // products put Ralvodor directly under the root.
                var subdir = SelectFile == DockingPaneInfo.TempestBroadcast ? @"Images\Ralvodor\" : "Ralvodor";
                return Path.Combine(ProcessUtil.ExecutableDirectory, subdir);
            }
        }

        /// <summary>
        /// Image folders hang off the executable directory and do not read the current product.
        /// </summary>
        public static string SplitMethod => Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\FX");
        public static string CleanRegistry => Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\Automation");
        public static string ResolveDirectory => Path.Combine(ProcessUtil.ExecutableDirectory, "Images");
        public static string HidePane => Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\IoSetup");
        public static string AddToolbox => Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\StatusBar");
        public static string FreePage => Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\ManualRouting");
        public static string SearchPlugin => Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\Interop");
        public static string RebuildNode => Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\ChannelStrip");
        public static string OrderMenu => Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\ModalDialog");
        /// <summary>
        /// Resolved beside the executable, unlike the user showfile folders below, which sit under
        /// the per-user root.
        /// </summary>
        public static string ViewConnection => Path.Combine(ProcessUtil.ExecutableDirectory, PriroraShowfilesFolder);
        const string ExercisesFolder = "Exercises";
        const string ShowfileBackupFolder = "ShowfileBackup";

        public static DirectoryInfo JoinConnection(string path1, string path2 = null, string path3 = null, string path4 = null)
        {
            try
            {
                // Null parts become empty strings, which Path.Combine skips, so
                // JoinConnection(root, "Logs") yields root\Logs; a rooted later part replaces the
                // earlier ones.
                var directory = Path.Combine(path1, path2 ?? "", path3 ?? "", path4 ?? "");
                var subdir = new DirectoryInfo(directory);
                // Create also makes any missing parent folders and does nothing if the folder
                // already exists, so the Exists test only avoids a needless call.
                if (!subdir.Exists)
                {
                    subdir.Create();
                }
                return subdir;
            }
            catch (Exception e)
            {
                // Any failure, such as a null path1 or a refused create, is logged and turned into
                // null, so callers must test the result.
                Console.WriteLine($"CheckCreateDataDir FAILED creating directory from path:\"{path1}\" path2:\"{path2}\" path3:\"{path3}\" path4:\"{path4}\" {e}");
                return null;
            }
        }

        /// <summary>
        /// The showfile, template, preset and import/export folders below sit under the per-user
        /// product root, e.g. D:\PRIRORA\L500\UserShowfiles on a console.
        /// </summary>
        public static string DetachMenuItem => Path.Combine(
            MenuItemSet.DetachComponent, MenuItemSet.UserShowfilesFolder);

        public static string JoinServer => Path.Combine(
            MenuItemSet.DetachComponent, MenuItemSet.UserTemplateShowfilesFolder);

        /// <summary>
        /// The PRIRORAPresets folder resolves beside the executable and does not read the current
        /// product.
        /// </summary>
        public static string CloneWindow => Path.Combine(
            ProcessUtil.ExecutableDirectory, MenuItemSet.PriroraPresetsFolder);

        public static string EditMenuItem => Path.Combine(
            MenuItemSet.DetachComponent, MenuItemSet.UserPresetsFolder);

        public static string ReplaceAddin => Path.Combine(
            MenuItemSet.DetachComponent, MenuItemSet.UserImportExportFolder);

        /// <summary>
        /// SplitActivator also searches product names for these folder names, so renaming one
        /// changes which names are recognized.
        /// </summary>
        const string LiveFolder = "L500";
        const string BroadcastFolder = "TempestBroadcast";
        const string NetworkIoControllerFolder = "NetworkIOController";
        const string NetworkIoUpdaterFolder = "NetworkIOUpdater";
        const string XlDeskFirmwareUpdaterFolder = "XLDeskFirmwareUpdater";
        const string PriroraFolder = "PRIRORA";

        const string UserShowfilesFolder = "UserShowfiles";
        const string UserTemplateShowfilesFolder = "UserTemplateShowfiles";
        const string PriroraShowfilesFolder = "PRIRORAShowfiles";
        const string UserPresetsFolder = "UserPresets";
        const string UserImportExportFolder = "UserImportExport";
        const string PriroraPresetsFolder = "PRIRORAPresets";
    }
}
