/*
 * Builds the folder paths the product reads and writes from two inputs: the product file structure
 * and the software platform reported by ProcessUtil. The static constructor picks the structure
 * from the Options family flags, and InitFromProductHardwarePlatform or SetProductFileStructure
 * can replace it later. Each data folder is a platform root (per-user hidden, common hidden or
 * per-user visible) joined to a Company\product segment, and the ini, config, log, project and
 * user folders hang off those. Image folders sit beside the executable instead. Any path that goes
 * through the product segment throws InvalidOperationException while the structure is Unset, so a
 * structure must be chosen before those properties are read.
 */
using System;
using System.IO;

namespace PRIRORA.UtilsLib
{
    public static class SystemFilePaths
    {
        /// <summary>
        /// Unset is the first member and so the default of the static backing field; it is what the
        /// structure reads until a setter assigns something else.
        /// </summary>
        public enum ProductFileStructure
        {
            Unset,
            TempestLive,
            TempestBroadcast,
            DanteController,
            NetworkIoUpdater,
            XlDeskFirmwareUpdater,
            Exercises,
            GroupSnoop,
            DanteDotNetTest,
            DanteUpdateTest,
            LiveTestHarness,
            BroadcastTestHarness,
            ControlRoomCore
        }


        /// <summary>
        /// The first segment of every product data path and of the export root name.
        /// </summary>
        private const string Company = "ExampleAudio";
        /// <summary>
        /// On WindowsEmbedded all three platform roots return this drive, so hidden and visible
        /// data share one tree there. For TempestLive, ProductPerUserHiddenDataDir and
        /// ProductPerUserVisibleDataDir are both D:\Company\L500.
        /// </summary>
        private const string DriveRoot = "D:\\";


        /// <summary>
        /// Process-wide state shared by every path property; the last setter wins, and nothing
        /// locks it.
        /// </summary>
        private static ProductFileStructure nameToken;
        public static ProductFileStructure AppProductFileStructure { get => nameToken;
            private set => nameToken = value;
        }


        /// <summary>
        /// The first true flag wins in the order tested, and Broadcast is tested before Live. When
        /// no flag is true the field keeps its default, Unset. This runs once, before the first use
        /// of any member, so a later InitFromProductHardwarePlatform or SetProductFileStructure
        /// call overrides its choice.
        /// </summary>
        static SystemFilePaths()
        {
            if (Options.Options.IsBroadcastFamily)
            {
                SetProductFileStructure(ProductFileStructure.TempestBroadcast);
                return;
            }
            if (Options.Options.IsLiveFamily)
            {
                SetProductFileStructure(ProductFileStructure.TempestLive);
                return;
            }

            if (Options.Options.IsDanteControllerFamily)
            {
                SetProductFileStructure(ProductFileStructure.DanteController);
                return;
            }

            if (Options.Options.IsNetworkIoUpdaterFamily)
            {
                SetProductFileStructure(ProductFileStructure.NetworkIoUpdater);
                return;
            }

            if (Options.Options.IsXlDeskFirmwareUpdaterFamily)
            {
                SetProductFileStructure(ProductFileStructure.XlDeskFirmwareUpdater);
                return;
            }

            if (Options.Options.IsExercisesFamily)
            {
                SetProductFileStructure(ProductFileStructure.Exercises);
                return;
            }

            if (Options.Options.IsGroupSnoopFamily)
            {
                SetProductFileStructure(ProductFileStructure.GroupSnoop);
                return;
            }

            if (Options.Options.IsDanteDotNetTestFamily)
            {
                SetProductFileStructure(ProductFileStructure.DanteDotNetTest);
                return;
            }

            if (Options.Options.IsDanteUpdateTestFamily)
            {
                SetProductFileStructure(ProductFileStructure.DanteUpdateTest);
                return;
            }

            if (Options.Options.IsControlRoomCoreFamily)
            {
                SetProductFileStructure(ProductFileStructure.ControlRoomCore);
                return;
            }
        }


        /// <summary>
        /// Maps a platform string by ordinal, case-sensitive substring tests where the first match
        /// wins, so "live" in lower case matches nothing. The argument must not be null, since the
        /// first Contains call is made on it.
        /// </summary>
        public static void InitFromProductHardwarePlatform(string productHardwarePlatform)
        {
            // Live is tested before Broadcast, so "L500 Broadcast" gives TempestLive, while
            // "SystemT Console" falls through to TempestBroadcast.
            if (productHardwarePlatform.Contains("L500") || productHardwarePlatform.Contains("Live"))
            {
                SetProductFileStructure(ProductFileStructure.TempestLive);
                return;
            }
            if (productHardwarePlatform.Contains("TempestBroadcast") || productHardwarePlatform.Contains("SystemT") || productHardwarePlatform.Contains("Broadcast"))
            {
                SetProductFileStructure(ProductFileStructure.TempestBroadcast);
                return;
            }

            if (productHardwarePlatform.Contains("NetworkIOController"))
            {
                SetProductFileStructure(ProductFileStructure.DanteController);
                return;
            }

            if (productHardwarePlatform.Contains("NetworkIOUpdater"))
            {
                SetProductFileStructure(ProductFileStructure.NetworkIoUpdater);
                return;
            }

            if (productHardwarePlatform.Contains("XLDeskFirmwareUpdater"))
            {
                SetProductFileStructure(ProductFileStructure.XlDeskFirmwareUpdater);
                return;
            }

            if (productHardwarePlatform.Contains("Exercises"))
            {
                SetProductFileStructure(ProductFileStructure.Exercises);
                return;
            }

            if (productHardwarePlatform.Contains("GroupSnoop"))
            {
                SetProductFileStructure(ProductFileStructure.GroupSnoop);
                return;
            }
            if (productHardwarePlatform.Contains("DanteDotNetTest"))
            {
                SetProductFileStructure(ProductFileStructure.DanteDotNetTest);
                return;
            }
            if (productHardwarePlatform.Contains("DanteUpdateTest"))
            {
                SetProductFileStructure(ProductFileStructure.DanteUpdateTest);
                return;
            }

            // Throwing leaves the structure chosen earlier, for example by the static constructor,
            // in place.
            throw new InvalidOperationException("Cannot set product file structure from product string: '" + productHardwarePlatform + "'");
        }


        /// <summary>
        /// No check is made on the value: passing Unset, or a number outside the enum, makes
        /// ListMemory and ExitPackage throw again on the next path read.
        /// </summary>
        public static void SetProductFileStructure(ProductFileStructure productFileStructure)
        {
            AppProductFileStructure = productFileStructure;
        }

        /// <summary>
        /// The two illegal-character readers test this before touching ConfigFileDir, which would
        /// throw while the structure is Unset.
        /// </summary>
        public static bool ProductFileStructureKnown => AppProductFileStructure != ProductFileStructure.Unset;


        /// <summary>
        /// The per-user hidden root. Windows and Linux use LocalApplicationData, and macOS uses the
        /// Personal folder joined to Library/Application Support.
        /// </summary>
        private static string InsertEmulator
        {
            get
            {
                switch (ProcessUtil.SoftwarePlatform)
                {
                    case SoftwarePlatform.WindowsEmbedded:
                        return DriveRoot;
                    case SoftwarePlatform.Windows:
                        return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    case SoftwarePlatform.MacOS:
                        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                            "Library", "Application Support");
                    case SoftwarePlatform.Linux:
                        return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                }
                // Reached for any SoftwarePlatform value the switch does not list, and the message
                // carries that value.
                throw new InvalidOperationException(string.Format(
                                                        "Unhandled application software platform ({0}).",
                                                        ProcessUtil.SoftwarePlatform));
            }
        }


        /// <summary>
        /// The machine-wide hidden root. On macOS it is the fixed /Library/Application Support, not
        /// a folder under the user's home.
        /// </summary>
        public static string CommonHiddenDataDir
        {
            get
            {
                switch (ProcessUtil.SoftwarePlatform)
                {
                    case SoftwarePlatform.WindowsEmbedded:
                        return DriveRoot;
                    case SoftwarePlatform.Windows:
                        return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    case SoftwarePlatform.MacOS:
                        return Path.Combine("/Library", "Application Support");
                    case SoftwarePlatform.Linux:
                        return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                }
                throw new InvalidOperationException(string.Format(
                                                        "Unhandled application software platform ({0}).",
                                                        ProcessUtil.SoftwarePlatform));
            }
        }


        /// <summary>
        /// The user-visible root. Windows uses the Personal folder, and macOS and Linux use
        /// UserProfile joined to Documents.
        /// </summary>
        private static string CopyCondition
        {
            get
            {
                switch (ProcessUtil.SoftwarePlatform)
                {
                    case SoftwarePlatform.WindowsEmbedded:
                        return DriveRoot;
                    case SoftwarePlatform.Windows:
                        return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    case SoftwarePlatform.MacOS:
                        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                                            "Documents");
                    case SoftwarePlatform.Linux:
                        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                                            "Documents");
                }
                throw new InvalidOperationException(string.Format(
                                                        "Unhandled application software platform ({0}).",
                                                        ProcessUtil.SoftwarePlatform));
            }
        }


        /// <summary>
        /// Reads Options.ApplicationDataStoredPerUser on every access, so ProductApplicationDataDir
        /// and everything built on it follow that option whenever it is read.
        /// </summary>
        private static string IncreaseProject
        {
            get
            {
                if (Options.Options.ApplicationDataStoredPerUser)
                {
                    return InsertEmulator;
                }
                return CommonHiddenDataDir;
            }
        }


        /// <summary>
        /// The product folder name used in every data path. Unset, or any value not listed, reaches
        /// the throw.
        /// </summary>
        private static string ListMemory
        {
            get
            {
                switch (AppProductFileStructure)
                {
                    case ProductFileStructure.TempestLive:
                        return "L500";
                    case ProductFileStructure.TempestBroadcast:
                        return "TempestBroadcast";
                    case ProductFileStructure.DanteController:
                        return "NetworkIOController";
                    case ProductFileStructure.NetworkIoUpdater:
                        return "NetworkIOUpdater";
                    case ProductFileStructure.XlDeskFirmwareUpdater:
                        return "XLDeskFirmwareUpdater";
                    case ProductFileStructure.Exercises:
                        return "Exercises";
                    case ProductFileStructure.GroupSnoop:
                        return "GroupSnoop";
                    case ProductFileStructure.DanteDotNetTest:
                        return "DanteDotNetTest";
                    case ProductFileStructure.DanteUpdateTest:
                        return "DanteUpdateTest";
                    case ProductFileStructure.ControlRoomCore:
                        return "ZENNERIA";
                }
                throw new InvalidOperationException(
                    string.Format("Unhandled application product file structure ({0}).",
                                  AppProductFileStructure));
            }
        }


        /// <summary>
        /// The export name. It differs from ListMemory only for TempestLive ("Live" against "L500")
        /// and TempestBroadcast ("SystemT" against "TempestBroadcast").
        /// </summary>
        private static string ExitPackage
        {
            get
            {
                switch (AppProductFileStructure)
                {
                    case ProductFileStructure.TempestLive:
                        return "Live";
                    case ProductFileStructure.TempestBroadcast:
                        return "SystemT";
                    case ProductFileStructure.DanteController:
                        return "NetworkIOController";
                    case ProductFileStructure.NetworkIoUpdater:
                        return "NetworkIOUpdater";
                    case ProductFileStructure.XlDeskFirmwareUpdater:
                        return "XLDeskFirmwareUpdater";
                    case ProductFileStructure.Exercises:
                        return "Exercises";
                    case ProductFileStructure.GroupSnoop:
                        return "GroupSnoop";
                    case ProductFileStructure.DanteDotNetTest:
                        return "DanteDotNetTest";
                    case ProductFileStructure.DanteUpdateTest:
                        return "DanteUpdateTest";
                    case ProductFileStructure.ControlRoomCore:
                        return "ZENNERIA";
                }
                throw new InvalidOperationException(
                    string.Format("Unhandled application product file structure ({0}).",
                                  AppProductFileStructure));
            }
        }


        /// <summary>
        /// A relative two-level segment joined under each platform root; for NetworkIoUpdater it is
        /// Company\NetworkIOUpdater.
        /// </summary>
        private static string InsertControl => Path.Combine(Company, ListMemory);


        /// <summary>
        /// Use for generating files that are hidden from the user.
        /// </summary>
        public static string ProductPerUserHiddenDataDir => Path.Combine(InsertEmulator, InsertControl);


        /// <summary>
        /// Use for generating files that are hidden from the user.
        /// </summary>
        public static string ProductCommonHiddenDataDir => Path.Combine(CommonHiddenDataDir, InsertControl);


        /// <summary>
        /// Use for generating files that are visible to the user.
        /// </summary>
        public static string ProductPerUserVisibleDataDir => Path.Combine(CopyCondition, InsertControl);


        /// <summary>
        /// Use for reading and writing Ini and Config and other persistent files.
        /// The Ini files are typically hidden from the user.
        /// </summary>
        public static string ProductApplicationDataDir => Path.Combine(IncreaseProject, InsertControl);


        /// <summary>
        /// Relative, with no root, so the caller decides where it goes; TempestBroadcast gives
        /// Company\SystemT.
        /// </summary>
        public static string ProductExportRootDirName => Path.Combine(Company, ExitPackage);


        /// <summary>
        /// On Windows with per-user storage and TempestLive this is
        /// LocalApplicationData\Company\L500\IniFiles; with common storage the root is
        /// CommonApplicationData instead.
        /// </summary>
        public static string IniFileDir => Path.Combine(ProductApplicationDataDir, "IniFiles");
        public static string ConfigFileDir => Path.Combine(ProductApplicationDataDir, "ConfigFiles");
        // The console software installs under one root on the embedded image (C:\PRIRORA\, as the
        // updater's Common class names it), a folder per version (v<version>\).
        public static string WinEmbApplicationInstallRootDir => @"C:\PRIRORA\";
        /// <summary>
        /// The current run's logs go one level below, in CurrentLogFileDir.
        /// </summary>
        public static string BaseLogFileDir => Path.Combine(ProductApplicationDataDir, "LogFiles");

        // Showfiles: the project's own state, working copy and background copies are hidden
        // application data; the user's showfiles and templates are visible in the documents tree.
        public static string ProjectDir => Path.Combine(ProductApplicationDataDir, "Project");
        /// <summary>
        /// Temp and Background are nested inside ProjectDir, so they follow it when the application
        /// data root moves.
        /// </summary>
        public static string ProjectTempDir => Path.Combine(ProjectDir, "Temp");
        public static string ProjectBackgroundDir => Path.Combine(ProjectDir, "Background");
        public static string SystemProjectsDir => Path.Combine(ProductApplicationDataDir, "SystemShowfiles");
        public static string SystemPresetsDir => Path.Combine(ProductApplicationDataDir, "SystemPresets");
        /// <summary>
        /// The visible root comes from the platform alone, not from ApplicationDataStoredPerUser,
        /// so showfiles stay in the user's documents even when application data is common.
        /// </summary>
        public static string UserProjectsDir => Path.Combine(ProductPerUserVisibleDataDir, "Showfiles");
        public static string UserTemplateProjectsDir => Path.Combine(ProductPerUserVisibleDataDir, "Templates");
        public static string PatchingImportExportDir => Path.Combine(ProductPerUserVisibleDataDir, "Patching");
        public static string EventManagerImportExportDir => Path.Combine(ProductPerUserVisibleDataDir, "Events");
        public const string ProjectExtension = ".show";
        /// <summary>
        /// The test ignores case, so "Gig.SHOW" passes. "show" with no dot has an empty extension
        /// and fails, and a null name gives a null extension, which also fails.
        /// </summary>
        public static bool ProjectExtensionValid(string fileName)
            => string.Equals(Path.GetExtension(fileName), ProjectExtension, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The directory made of the given parts, created when it does not exist; null when that fails
        /// (see <see cref="DataPaths.CheckCreateDataDir"/>).
        /// </summary>
        public static DirectoryInfo CheckCreateDataDir(string path, string path2 = null, string path3 = null, string path4 = null)
            => DataPaths.CheckCreateDataDir(path, path2, path3, path4);


        // Images ship beside the executable, a folder per category under Images; broadcast keeps
        // the eyeconic images under Images\Ralvodor, the other products directly under Ralvodor.
        public static string UncategorisedImagesDir => Path.Combine(ProcessUtil.ExecutableDirectory, "Images");
        /// <summary>
        /// Image folders are built from ExecutableDirectory on every access and do not read the
        /// product structure, so they resolve even while it is Unset; RalvodorDir is the one
        /// exception.
        /// </summary>
        public static string AutomationImagesDir => Path.Combine(UncategorisedImagesDir, "Automation");
        /// <summary>
        /// Unset counts as non-broadcast here, giving the executable folder's Ralvodor rather than
        /// Images\Ralvodor.
        /// </summary>
        public static string RalvodorDir => AppProductFileStructure == ProductFileStructure.TempestBroadcast
            ? Path.Combine(UncategorisedImagesDir, "Ralvodor")
            : Path.Combine(ProcessUtil.ExecutableDirectory, "Ralvodor");
        public static string FxImagesDir => Path.Combine(UncategorisedImagesDir, "FX");
        public static string IoSetupImagesDir => Path.Combine(UncategorisedImagesDir, "IoSetup");
        /// <summary>
        /// Nested one level under IoSetupImagesDir.
        /// </summary>
        public static string IoSetupRedundancyImagesDir => Path.Combine(IoSetupImagesDir, "Redundancy");
        public static string StatusBarImagesDir => Path.Combine(UncategorisedImagesDir, "StatusBar");
        public static string ManualRoutingImagesDir => Path.Combine(UncategorisedImagesDir, "ManualRouting");
        public static string InteropImagesDir => Path.Combine(UncategorisedImagesDir, "Interop");
        public static string ChannelStripImagesDir => Path.Combine(UncategorisedImagesDir, "ChannelStrip");
        public static string ModalDialogImagesDir => Path.Combine(UncategorisedImagesDir, "ModalDialog");
        public static string EventsImagesDir => Path.Combine(UncategorisedImagesDir, "Events");
        public static string ButtonsImagesDir => Path.Combine(UncategorisedImagesDir, "Buttons");
        public static string ExternalControlImagesDir => Path.Combine(UncategorisedImagesDir, "ExternalControl");

        /// <summary>
        /// Public so callers can match the folder by name without building the whole path.
        /// </summary>
        public const string CurrentLogFileDirName = "CurrentRun";


        public static string CurrentLogFileDir => Path.Combine(BaseLogFileDir, CurrentLogFileDirName);


        /// <summary>
        /// Each suffix includes its leading dot, so it can be appended straight onto a base name;
        /// both HTML spellings are kept.
        /// </summary>
        public const string IniSuffix = ".ini";
        public const string ConfigSuffix = ".cfg";
        public const string CsvFileSuffix = ".csv";
        public const string HtmlFileSuffix = ".html";
        public const string HtmFileSuffix = ".htm";

        /// <summary>
        /// Compile-time concatenation gives ProjectFileNameIllegalChars.cfg, and that same name is
        /// looked up in the config folder and beside the assembly.
        /// </summary>
        public const string ProjectFileNameIllegalCharsFileName = "ProjectFileNameIllegalChars" + ConfigSuffix;

        /// <summary>
        /// The characters a project file's name may not hold besides the file system's own (a browser's name
        /// rules take them in place of their default '@'). No file gives them: they are the first line of the
        /// settings file ProjectFileNameIllegalChars.cfg in the config folder, else of the copy shipped beside
        /// this assembly; empty without either.
        /// </summary>
        public static string ProjectFileNameIllegalChars
        {
            get
            {
                // Skipping the config folder while Unset avoids the InvalidOperationException that
                // ConfigFileDir would raise, so the value stays readable before a structure is
                // chosen.
                var settingsFile = ProductFileStructureKnown ? Path.Combine(ConfigFileDir, ProjectFileNameIllegalCharsFileName) : null;
                // Falls back when the config copy is missing too, not only when the structure is
                // unknown.
                if (settingsFile == null || !File.Exists(settingsFile))
                    settingsFile = Path.Combine(Path.GetDirectoryName(typeof(SystemFilePaths).Assembly.Location), ProjectFileNameIllegalCharsFileName);
                if (!File.Exists(settingsFile))
                    return string.Empty;
                // The file is read again on every access with no caching, and only its first line
                // counts; an empty file gives an empty string.
                var lines = File.ReadAllLines(settingsFile);
                return lines.Length > 0 ? lines[0] : string.Empty;
            }
        }

        /// <summary>
        /// Compile-time concatenation gives FilePathIllegalChars.cfg, used for both lookup
        /// locations.
        /// </summary>
        public const string FilePathIllegalCharsFileName = "FilePathIllegalChars" + ConfigSuffix;

        /// <summary>
        /// The characters a file path's name may not hold besides the file system's own (031's import/export
        /// browser gives them to its panes' name rules). No file gives them: they are the first line of the
        /// settings file FilePathIllegalChars.cfg in the config folder, else of the copy shipped beside this
        /// assembly; empty without either.
        /// </summary>
        public static string FilePathIllegalChars
        {
            get
            {
                // Same order as the project-name reader: the config folder only when the structure
                // is known, then the assembly's own folder.
                var settingsFile = ProductFileStructureKnown ? Path.Combine(ConfigFileDir, FilePathIllegalCharsFileName) : null;
                if (settingsFile == null || !File.Exists(settingsFile))
                    settingsFile = Path.Combine(Path.GetDirectoryName(typeof(SystemFilePaths).Assembly.Location), FilePathIllegalCharsFileName);
                if (!File.Exists(settingsFile))
                    return string.Empty;
                var lines = File.ReadAllLines(settingsFile);
                // Lines after the first are ignored, so the whole set of characters must sit on
                // one line.
                return lines.Length > 0 ? lines[0] : string.Empty;
            }
        }
    }
}
