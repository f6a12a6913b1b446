/*
 * Resolves the folder paths, file names and extensions the application uses from the current
 * product in ReplaceMenu and from the build environment. The static constructor picks the product
 * from Options flags, and AddEmulator can replace it from a product string. Most paths are a user
 * root, data root or executable directory plus the PRIRORA folder and a product folder. Getters
 * that go through ProductFolder or ProductKey throw while the product is None or Unknown. The
 * environment is read on every access, so results can differ between calls.
 */
using System;
using System.IO;
using Options;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    public static class NetworkTable
    {

        /// <summary>
        /// None and Unknown have no folder, so every path built on ProductFolder or ProductKey
        /// throws for them.
        /// </summary>
        public enum Control { None, Unknown, TempestLive, TempestBroadcast, NetworkIoController, NetworkIoUpdater, XlDeskFirmwareUpdater, Exercises, GroupSnoop }

        #region Variables

        // product name folders
        private const string PRIRORA = "PRIRORA";
        /// <summary>
        /// The folder name for Control.TempestLive is this constant, not the enum name.
        /// </summary>
        private const string TempestLive4 = "L500";
        private const string TempestBroadcast = "TempestBroadcast";
        private const string NetworkIoController = "NetworkIOController";
        private const string NetworkIoUpdater = "NetworkIOUpdater";
        private const string XlDeskFirmwareUpdater = "XLDeskFirmwareUpdater";
        private const string Exercises = "Exercises";
        private const string GroupSnoop = "GroupSnoop";
        /// <summary>
        /// Folder under the product data path that holds SaveAssembly and, beneath it, Temp and
        /// Background.
        /// </summary>
        private const string ShowfileBackup = "ShowfileBackup";

        // Broadcast
        private const string Background = "Background";
        private const string Temp = "Temp";

        // Live
        private const string UserShowfiles = "UserShowfiles";
        private const string UserTemplateShowfiles = "UserTemplateShowfiles";
        private const string PRIRORAShowfiles = "PRIRORAShowfiles";
        private const string UserPresets = "UserPresets";
        private const string UserImportExport = "UserImportExport";
        private const string UserOfflineConfigFiles = "UserOfflineConfigFiles";
        private const string PRIRORAPresets = "PRIRORAPresets";

        // Common
        public const string firstUri = "PrjState.xml";
        public const string containerHeader = "Clients.dat";
        public const string handlerToken = "Info.xml";
        public const string outputList = "Notes.xml";
        public const string log = "data";
        public const string activeKeywords = "PathPresets";
        public const string nextUri = "FXPresets";
        public const string versionID = "FXRackPresets";
        public const string lineID = "CurrentRun";
        public const string colorPosition = ".show";
        /// <summary>
        /// .pre, .fxpre and .fxrackpre are the three preset extensions that CleanPane checks.
        /// </summary>
        public const string lockCache = ".pre";
        public const string activeOutput = ".fxpre";
        public const string variableCache = ".fxrackpre";
        public const string dataLength = ".ini";
        public const string messageEnabled = ".cfg";
        public const string messageInitialized = ".csv";
        public const string userDataCache = ".html";
        public const string dataMap = ".htm";
        #endregion

        private static Control _product;
        /// <summary>
        /// Checks the Options flags in a fixed order and takes the first one that is true, so a
        /// machine with both the Live and Broadcast structures is treated as Live. With no flag set
        /// the product is Unknown, and path getters throw until AddEmulator or ReplaceMenu sets
        /// one.
        /// </summary>
        static NetworkTable()
        {
            if (Options.Options.HasLiveFileStructure)
            {
                ReplaceMenu = Control.TempestLive;
            }
            else if (Options.Options.HasBroadcastFileStructure)
            {
                ReplaceMenu = Control.TempestBroadcast;
            }
            else if (Options.Options.HasDanteControllerFileStructure)
            {
                ReplaceMenu = Control.NetworkIoController;
            }
            else if (Options.Options.HasNetworkIoUpdaterFileStructure)
            {
                ReplaceMenu = Control.NetworkIoUpdater;
            }
            else if (Options.Options.HasXlDeskFirmwareUpdaterFileStructure)
            {
                ReplaceMenu = Control.XlDeskFirmwareUpdater;
            }
            else if (Options.Options.HasExercisesFileStructure)
            {
                ReplaceMenu = Control.Exercises;
            }
            else if (Options.Options.HasGroupSnoopFileStructure)
            {
                ReplaceMenu = Control.GroupSnoop;
            }
            else
                ReplaceMenu = Control.Unknown;
        }

        /// <summary>
        /// Used only to choose between the production and development roots in UserRoot and
        /// DataRoot.
        /// </summary>
        private enum BuildEnvironment
        {
            Development,
            Production
        }

        private static BuildEnvironment CurrentEnvironment
        {
            get
            {
                // Development when ProcessUtil.IsInDevelopmentMode is true. It is read on every
                // access, so the roots can change at run time.
                return ProcessUtil.IsInDevelopmentMode ? BuildEnvironment.Development : BuildEnvironment.Production;
            }
        }


        /// <summary>
        /// Changing this changes every path built on ProductFolder or ProductKey at the next read.
        /// </summary>
        public static Control ReplaceMenu
        {
            get { return _product; }
            set { _product = value; }
        }




        /// <summary>
        /// Sets the product from a string by case-sensitive substring match, and the first match in
        /// the order written wins. "SystemT 2" gives TempestBroadcast, and a string holding both
        /// "L500" and "Exercises" gives TempestLive. A string that matches nothing throws and
        /// leaves ReplaceMenu unchanged; a null string throws NullReferenceException.
        /// </summary>
        public static void AddEmulator(string value)
        {
            // Accepts either the folder name L500 or the enum-style name.
            if (value.Contains(TempestLive4) || value.Contains("TempestLive"))
            {
                ReplaceMenu = Control.TempestLive;
            }
            else if (value.Contains(TempestBroadcast) || value.Contains("SystemT"))
            {
                ReplaceMenu = Control.TempestBroadcast;
            }
            else if (value.Contains(NetworkIoController))
            {
                ReplaceMenu = Control.NetworkIoController;
            }
            else if (value.Contains(NetworkIoUpdater))
            {
                ReplaceMenu = Control.NetworkIoUpdater;
            }
            else if (value.Contains(XlDeskFirmwareUpdater))
            {
                ReplaceMenu = Control.XlDeskFirmwareUpdater;
            }
            else if (value.Contains(Exercises))
            {
                ReplaceMenu = Control.Exercises;
            }
            else if (value.Contains(GroupSnoop))
            {
                ReplaceMenu = Control.GroupSnoop;
            }
            else
            {
                // The message includes the rejected string.
                throw new InvalidOperationException(string.Format("Cannot set product file structure from product string: '{0}'", value));
            }

        }
        
        #region Install & Roaming Profile





        
        /// <summary>
        /// Per-user local application data folder, used as the user root in production.
        /// </summary>
        private static string LocalAppDataRoot
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData); }
        }



        /// <summary>
        /// In development the user root and the data root are the same drive root, so user and data
        /// folders share one tree.
        /// </summary>
        private static string DevelopmentUserRoot
        {
            get { return "D:\\"; }
        }
        
        private static string ProgramDataRoot
        {
            get { return "C:\\ProgramData"; }
        }
        
        private static string DevelopmentDataRoot
        {
            get { return @"D:\"; }
        }


        /// <summary>
        /// UserRoot and DataRoot each read CurrentEnvironment separately, so two paths read at
        /// different times can come from different roots.
        /// </summary>
        private static string UserRoot
        {
            get { return CurrentEnvironment == BuildEnvironment.Production ? LocalAppDataRoot : DevelopmentUserRoot; }
        }

        private static string DataRoot
        {
            get { return CurrentEnvironment == BuildEnvironment.Production ? ProgramDataRoot : DevelopmentDataRoot; }
        }

        /// <summary>
        /// Maps the product to its folder name: Live gives L500, and each other product gives its
        /// own name. None and Unknown reach the default case and throw, with the value shown twice
        /// in the message.
        /// </summary>
        private static string ProductFolder
        {
            get
            {
                switch (ReplaceMenu)
                {
                    case Control.TempestLive: return TempestLive4;
                    case Control.TempestBroadcast: return TempestBroadcast;
                    case Control.NetworkIoController: return NetworkIoController;
                    case Control.NetworkIoUpdater: return NetworkIoUpdater;
                    case Control.XlDeskFirmwareUpdater: return XlDeskFirmwareUpdater;
                    case Control.Exercises: return Exercises;
                    case Control.GroupSnoop: return GroupSnoop;
                    default: throw new InvalidOperationException(string.Format("You must set a current product file structure ({0}, {1}).", ReplaceMenu, _product));
                }
            }
        }

        /// <summary>
        /// Unlike ProductFolder, this maps Live to "Live" and Broadcast to "SystemT". Only
        /// SearchAspect uses this key.
        /// </summary>
        private static string ProductKey
        {
            get
            {
                switch (ReplaceMenu)
                {
                    case Control.TempestLive: return "Live";
                    case Control.TempestBroadcast: return "SystemT";
                    case Control.NetworkIoController: return "NetworkIoController";
                    case Control.NetworkIoUpdater: return "NetworkIoUpdater";
                    case Control.XlDeskFirmwareUpdater: return "XlDeskFirmwareUpdater";
                    case Control.Exercises: return Exercises;
                    case Control.GroupSnoop: return GroupSnoop;
                    default: throw new InvalidOperationException(string.Format("You must set a current product file structure ({0}, {1}).", ReplaceMenu, _product));
                }
            }
        }


        
        private static string ProductSubFolder
        {
            // For example, PRIRORA\L500 for Live.
            get { return Path.Combine(PRIRORA, ProductFolder); }
        }


        private static string ProductDataPath
        {
            // Production Live: C:\ProgramData\PRIRORA\L500. Development: D:\PRIRORA\L500.
            get { return Path.Combine(DataRoot, ProductSubFolder); }
        }


        public static string PrintStream
        {
            // Per-user product folder, for example the local application data folder plus
            // PRIRORA\L500 in production.
            get { return Path.Combine(UserRoot, ProductSubFolder); }
        }

        public static string SearchAspect
        {
            // A relative path, for example PRIRORA\SystemT for Broadcast. It is never rooted.
            get { return Path.Combine(PRIRORA, ProductKey); }
        }

        /// <summary>
        /// Fixed absolute install folders that end in a separator and do not depend on the
        /// environment. Every other product throws here, including None and Unknown.
        /// </summary>
        public static string DisposeDrive
        {
            get
            {
                if (ReplaceMenu == Control.TempestLive)
                    return @"C:\Program Files\PRIRORA\TempestLive\";
                
                if (ReplaceMenu == Control.TempestBroadcast)
                    return @"C:\Program Files\PRIRORA\TempestBroadcast\";

                throw new InvalidOperationException("No install directory defined for this product.");
            }
        }

        public static string SaveAssembly
        {
            // For example, C:\ProgramData\PRIRORA\TempestBroadcast\ShowfileBackup in production.
            get { return Path.Combine(ProductDataPath, ShowfileBackup); }
        }
        #endregion
        #region Source Files

        /// <summary>
        /// Gets the temporary folder of the showfile backup.
        /// </summary>
        /// <value>
        /// The temporary showfile backup path.
        /// </value>
        public static string UncheckActivity
        {
            // Temp sits under the ShowfileBackup folder and throws like ProductFolder when no
            // product is set.
            get { return Path.Combine(SaveAssembly, Temp); }
        }

        /// <summary>
        /// Gets the Broadcast background graphics path.
        /// </summary>
        /// <value>
        /// The Broadcast background graphics path.
        /// </value>
        public static string DisconnectAction
        {
            // Background sits beside Temp under the backup folder, not directly under the product
            // data path.
            get { return Path.Combine(SaveAssembly, Background); }
        }


        /// <summary>
        /// Gets the show files extension.
        /// </summary>
        /// <value>
        /// The show files extension.
        /// </value>
        public static string HideVector
        {
            // Gives the search pattern "*.show", built from colorPosition.
            get { return string.Format("*{0}", colorPosition); }
        }

        /// <summary>
        /// Gets the preset files extension.
        /// </summary>
        /// <value>
        /// The preset files extension.
        /// </value>
        public static string HideBuilder
        {
            // "*pre" has no dot, so one pattern matches .pre, .fxpre and .fxrackpre, and also any
            // name that ends in pre.
            get { return "*pre"; }
        }

        #endregion

        #region SymbolMenu

        public static string DeployBuilder
        {
            get { return @"@"; }
        }

        /// <summary>
        /// Same value as DeployBuilder, "@".
        /// </summary>
        public static string DetachSelection
        {
            get { return DeployBuilder; }
        }

        /// <summary>
        /// Gives "@.".
        /// </summary>
        public static string ExtractTreeNode
        {
            get { return string.Concat(DeployBuilder, "."); }
        }

        /// <summary>
        /// Returns True if the given file should be moved to Show files.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool CloseToolbar(string value)
        {
            // The match is case-sensitive: "a.show" gives true and "a.SHOW" gives false. A null
            // value throws.
            return value.EndsWith(colorPosition);
        }

        public static bool CleanPane(string value)
        {
            // Three checks are needed because ".fxpre" does not end with ".pre"; its last four
            // characters are "xpre".
            return value.EndsWith(lockCache) || value.EndsWith(activeOutput) || value.EndsWith(variableCache);
        }


        /// <summary>
        /// True for showfiles and presets alike.
        /// </summary>
        public static bool DisposeOutline(string value)
        {
            return CleanPane(value) || CloseToolbar(value);
        }
        #endregion

        #region Live
        /// <summary>
        /// These Live configuration folders sit under the product data path, so they follow both
        /// the product and the environment.
        /// </summary>
        public static string SaveControl
        {
            get { return Path.Combine(ProductDataPath, "IniFiles"); }
        }

        public static string LoadToolbar
        {
            get { return Path.Combine(ProductDataPath, "ConfigFiles"); }
        }

        public static string EditDockingPane
        {
            get { return Path.Combine(ProductDataPath, "LogFiles"); }
        }

        /// <summary>
        /// Run log folder, LogFiles\CurrentRun, under the product data path.
        /// </summary>
        public static string SelectSymbol
        {
            get { return Path.Combine(EditDockingPane, lineID); }
        }
        
        public static string RebuildResource
        {
            get
            {
                // Broadcast keeps these images under Images\Ralvodor. Other products use Ralvodor
                // directly under the root.
                string ralvodor = ReplaceMenu == Control.TempestBroadcast ? @"Images\Ralvodor\" : "Ralvodor";
                // The Broadcast result ends in a separator and the other result does not.
                return Path.Combine(ProcessUtil.ExecutableDirectory, ralvodor);
            }
        }

        /// <summary>
        /// Image folders under the executable directory depend on neither the product nor the
        /// environment, so these getters do not throw when no product is set.
        /// </summary>
        public static string TestEditor
        {
            get { return Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\FX");}
        }

        public static string DisableStream
        {
            get { return Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\Automation"); }
        }

        public static string Process
        {
            get { return Path.Combine(ProcessUtil.ExecutableDirectory, @"Images"); }
        }

        public static string PrintCommand
        {
            get { return Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\IoSetup"); }
        }

        public static string SplitGroup
        {
            get { return Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\StatusBar"); }
        }

        public static string CleanCommand
        {
            get { return Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\ManualRouting"); }
        }

        public static string ChangeServer
        {
            get { return Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\Interop"); }
        }

        public static string ToggleMenu
        {
            get { return Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\ChannelStrip"); }
        }

        public static string PrintGroup
        {
            get { return Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\ModalDialog"); }
        }

        public static string ExtractContext
        {
            get { return Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\Events"); }
        }

        public static string ReduceNetwork
        {
            get { return Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\IoSetupRedundancy"); }
        }

        public static string JoinForm
        {
            // Shipped showfiles and presets are under ProcessUtil.ExecutableDirectory. The user copies
            // are under PrintStream.
            get { return Path.Combine(ProcessUtil.ExecutableDirectory, PRIRORAShowfiles); }
        }

        public static string CloneXmlFile
        {
            // Throws while no product is set, because PrintStream goes through ProductFolder.
            get { return Path.Combine(PrintStream, UserShowfiles); }
        }

        public static string QuoteAspect
        {
            get { return Path.Combine(PrintStream, UserTemplateShowfiles); }
        }

        public static string QuoteDeployment
        {
            get { return Path.Combine(ProcessUtil.ExecutableDirectory, PRIRORAPresets); }
        }

        public static string SplitView
        {
            get { return Path.Combine(PrintStream, UserPresets); }
        }

        public static string EnableContext
        {
            get { return Path.Combine(PrintStream, UserImportExport); }
        }

        public static string UpdateTextFile
        {
            // Offline config files for the user live under PrintStream, while LoadToolbar config
            // files live under the shared product data path.
            get { return Path.Combine(PrintStream, UserOfflineConfigFiles); }
        }

        #endregion

        /// <summary>
        /// Create a DirectoryInfo object from path components, adding a new subdirectory if it does not exist already.
        /// </summary>
        /// <param name="path1"></param>
        /// <param name="path2"></param>
        /// <param name="path3"></param>
        /// <param name="path4"></param>
        /// <returns>Returns a DirectoryInfo object if successful, null otherwise.</returns>
        public static DirectoryInfo ConnectProcess(string path1, string path2 = null, string path3 = null, string path4 = null)
        {
            // Any failure, including a null path1 or an invalid or inaccessible path, is written
            // to the console and yields null instead of an exception.
            try
            {
                // Null optional parts become empty strings, which Path.Combine skips. A rooted
                // later part replaces the parts before it.
                DirectoryInfo directory = new DirectoryInfo(Path.Combine(path1, path2 ?? "", path3 ?? "", path4 ?? ""));
                if (!directory.Exists)
                {
                    // Create also makes any missing parent folders.
                    directory.Create();
                }
                return directory;
            }
            catch (Exception ex)
            {
                Console.WriteLine(@"CheckCreateDataDir FAILED creating directory from path:""{0}"" path2:""{1}"" path3:""{2}"" path4:""{3}"" {4}", path1, path2, path3, path4, ex);
            }
            // Reached only after the catch has logged the failure.
            return null;
        }


    }
}
