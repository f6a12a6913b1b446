/*
 * Resolves product-specific folder paths, file names and file-type checks from two inputs: the
 * product kind held in PublishDisk and the platform reported by ProcessUtil.IsOnAConsole. The
 * static constructor seeds PublishDisk from Options flags, and IncreaseDisk can replace it later
 * from a string. Per-user and settings paths join a platform root, PRIRORA and a product folder,
 * so they throw InvalidOperationException while PublishDisk is None. Image and factory folders
 * hang off ProcessUtil.ExecutableDirectory and do not depend on the product. DeleteAspect builds a
 * directory path and creates it on demand.
 */
using System;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using PRIRORA.UtilsLib;
using Options;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Some product-specific knowledge about directory and filenames
    /// </summary>
    public static class EditorTable
    {
        /// <summary>
        /// Embedded is chosen when ProcessUtil.IsOnAConsole is true; it moves the user and settings
        /// roots to the D: drive.
        /// </summary>
        private enum MenuList {Embedded, Windows}

        #region enums

        // never delete - only add new enumerations:
        public enum EmulatorStack
        {
            /// <summary>
            /// None is what the static constructor picks when no Options flag is set.
            /// ProductDirectory and AppDirectory reject it, so every path built on them throws
            /// until another value is set.
            /// </summary>
            None=0,
            Legacy=1,
            Live=2,
            Broadcast=3,
            NetworkIoController=4,
            NetworkIoUpdater=5,
            XlDeskFirmwareUpdater=6,
            Exercises=7,

        };

        #endregion enums

        #region private constants
        /// <summary>
        /// L500, TempestBroadcast, NetworkIoController, NetworkIoUpdater, XlDeskFirmwareUpdater and
        /// Exercises serve both as the substrings IncreaseDisk looks for and as the folder names
        /// ProductDirectory returns.
        /// </summary>
        private const string PRIRORA = "PRIRORA";
        private const string L500 = "L500";
        private const string TempestBroadcast = "TempestBroadcast";
        private const string NetworkIoController = "NetworkIOController";
        private const string NetworkIoUpdater = "NetworkIOUpdater";
        private const string XlDeskFirmwareUpdater = "XLDeskFirmwareUpdater";
        private const string Exercises = "Exercises";
        private const string ShowfileBackup = "ShowfileBackup";
        private const string Background = "Background";
        private const string Temp = "Temp";
        private const string UserShowfiles = "UserShowfiles";
        private const string PriroraShowfiles = "PRIRORAShowfiles";
        private const string UserPresets = "UserPresets";
        private const string PriroraPresets = "PRIRORAPresets";
        #endregion private constants

        #region public constants
        /// <summary>
        /// The extension constants drive EnableResource and QuoteForm, where they are matched as
        /// case-sensitive suffixes.
        /// </summary>
        public const string ProjectStateFileName = "PrjState.xml";
        public const string ClientsFileName = "Clients.dat";
        public const string InfoFileName = "Info.xml";
        public const string NotesFileName = "Notes.xml";
        public const string DataDirectoryName = "data";
        public const string PathPresetsDirectoryName = "PathPresets";
        public const string FxPresetsDirectoryName = "FXPresets";
        public const string FxRackPresetsDirectoryName = "FXRackPresets";
        public const string CurrentRunDirectoryName = "CurrentRun";
        public const string ShowExtension = ".show";
        public const string PresetExtension = ".pre";
        public const string FxPresetExtension = ".fxpre";
        public const string FxRackPresetExtension = ".fxrackpre";
        public const string IniExtension = ".ini";
        public const string CfgExtension = ".cfg";
        #endregion public constants

        #region Private Static Fields
        /// <summary>
        /// Backing field for PublishDisk. The property does no checking, so any value, None
        /// included, can be stored.
        /// </summary>
        private static EmulatorStack _emulatorStack;
        #endregion Private Static Fields

        #region constructor
        /// <summary>
        /// The Options flags are checked in a fixed order and the first true one wins, so if both
        /// the live and broadcast flags are set, Live is chosen. With none set, the product stays
        /// None.
        /// </summary>
        static EditorTable()
        {
            if (Options.Options.HasLiveFileStructure)
            {
                PublishDisk = EmulatorStack.Live;
            }
            else if (Options.Options.HasBroadcastFileStructure)
            {
                PublishDisk = EmulatorStack.Broadcast;
            }
            else if (Options.Options.HasDanteControllerFileStructure)
            {
                PublishDisk = EmulatorStack.NetworkIoController;
            }
            else if (Options.Options.HasNetworkIoUpdaterFileStructure)
            {
                PublishDisk = EmulatorStack.NetworkIoUpdater;
            }
            else if (Options.Options.HasXlDeskFirmwareUpdaterFileStructure)
            {
                PublishDisk = EmulatorStack.XlDeskFirmwareUpdater;
            }
            else if (Options.Options.HasExercisesFileStructure)
            {
                PublishDisk = EmulatorStack.Exercises;
            }
            else
            {
                PublishDisk = EmulatorStack.None;
            }
        }

        #endregion constructor

        #region Private Properties

        /// <summary>
        /// This is evaluated on every access, so UsersRoot and SettingsRoot follow
        /// ProcessUtil.IsOnAConsole each time a path is requested.
        /// </summary>
        static private MenuList Platform
        {
            get { return ProcessUtil.IsOnAConsole ? MenuList.Embedded : MenuList.Windows; }
        }

        #endregion Private Properties

        #region public Static Properties

        public static EmulatorStack PublishDisk
        {
            get { return _emulatorStack; }
            set { _emulatorStack = value; }
        }

        /// <summary>
        /// Set the current product file structure type by supplying a string
        /// </summary>
        /// <param name="s"></param>
        public static void IncreaseDisk(string s)
        {
            // Contains is an ordinal, case-sensitive substring test and the branches are tried in
            // order. For example, MyL500App selects Live, while a lower-case networkiocontroller
            // matches nothing and throws. On a throw, PublishDisk keeps its previous value.
            if (s.Contains(L500) || s.Contains("TempestLive"))
                PublishDisk = EmulatorStack.Live;
            else if (s.Contains(TempestBroadcast) || s.Contains("SystemT"))
                PublishDisk = EmulatorStack.Broadcast;
            else if (s.Contains(NetworkIoController))
                PublishDisk = EmulatorStack.NetworkIoController;
            else if (s.Contains(NetworkIoUpdater))
                PublishDisk = EmulatorStack.NetworkIoUpdater;
            else if (s.Contains(XlDeskFirmwareUpdater))
                PublishDisk = EmulatorStack.XlDeskFirmwareUpdater;
            else if (s.Contains(Exercises))
                PublishDisk = EmulatorStack.Exercises;
            else
                throw new System.InvalidOperationException("Cannot set product file structure from supplied string.");
        }

        #endregion

        #region Private Properties

        static private string LocalAppDataRoot
        {
            get
            {
                return System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }
        }

        /// <summary>
        /// On the embedded platform the users root and the settings root are both D:\, so for Live,
        /// GenerateNode and the settings product folder are the same path, D:\PRIRORA\L500.
        /// </summary>
        static private string EmbeddedUsersRoot
        {
            get { return @"D:\"; }
        }

        static private string DocumentsRoot
        {
            // This is the Windows settings root returned by SettingsRoot, so settings, logs and
            // show backups land under C:\ProgramData.
            get { return @"C:\ProgramData"; }
        }

        static private string ProgramDataRoot
        {
            get { return @"D:\"; }
        }

        static private string UsersRoot
        {
            // MenuList has only two values, so the else branch is the embedded root.
            get
            {
                if(Platform== MenuList.Windows)
                    return LocalAppDataRoot;
                else
                    return EmbeddedUsersRoot;
            }
        }

        static private string SettingsRoot
        {
            get
            {
                // Windows maps to C:\ProgramData and Embedded to D:\. This root feeds
                // SettingsProductDirectory and, through it, every backup, ini, config and log
                // folder.
                if(Platform== MenuList.Windows)
                    return DocumentsRoot;
                else
                    return ProgramDataRoot;
            }
        }

        static private string ProductDirectory
        {
            get
            {
                // This is the folder name under PRIRORA for per-user and settings data. It differs
                // from AppDirectory for Live (L500 versus Live) and for Broadcast
                // (TempestBroadcast versus SystemT).
                switch (PublishDisk)
                {
                    case EmulatorStack.Live:
                        return L500;
                    case EmulatorStack.Broadcast:
                        return TempestBroadcast;
                    case EmulatorStack.NetworkIoController:
                        return NetworkIoController;
                    case EmulatorStack.NetworkIoUpdater:
                        return NetworkIoUpdater;
                    case EmulatorStack.XlDeskFirmwareUpdater:
                        return XlDeskFirmwareUpdater;
                    case EmulatorStack.Exercises:
                        return Exercises;
                    default:
                        // This is reached for None or for any value outside the enum. The message
                        // prints both the property and the field, and they hold the same value
                        // because the property only wraps the field.
                        throw new System.InvalidOperationException($@"You must set a current product file structure ({PublishDisk}, {_emulatorStack}).");
                }
            }
        }

        static private string AppDirectory
        {
            get
            {
                // This is the name used by CheckGroup. For the network and firmware products it
                // differs from ProductDirectory only in casing: NetworkIoController here versus
                // NetworkIOController there. Exercises is identical in both.
                switch (PublishDisk)
                {
                    case EmulatorStack.Live:
                        return "Live";
                    case EmulatorStack.Broadcast:
                        return "SystemT";
                    case EmulatorStack.NetworkIoController:
                        return "NetworkIoController";
                    case EmulatorStack.NetworkIoUpdater:
                        return "NetworkIoUpdater";
                    case EmulatorStack.XlDeskFirmwareUpdater:
                        return "XlDeskFirmwareUpdater";
                    case EmulatorStack.Exercises:
                        return Exercises;
                    default:
                        throw new System.InvalidOperationException($@"You must set a current product file structure ({PublishDisk}, {_emulatorStack}).");
                }
            }
        }

        #endregion Private Properties

        #region Private Paths

        /// <summary>
        /// This is a relative path, for example PRIRORA\L500, and it is not rooted until it is
        /// combined with a root.
        /// </summary>
        static private string CompanyProductDirectory
        {
            get { return System.IO.Path.Combine(PRIRORA, ProductDirectory); }
        }

        static private string SettingsProductDirectory
        {
            // This is the rooted settings folder, for example D:\PRIRORA\TempestBroadcast for
            // Broadcast on the embedded platform. All backup, ini, config and log paths start
            // here.
            get { return System.IO.Path.Combine(SettingsRoot, CompanyProductDirectory); }
        }
        #endregion Private Paths

        #region Public Methods and Properties

        /// <summary>
        /// This is the per-user product folder. On Windows with Live it is
        /// &lt;LocalAppData&gt;\PRIRORA\L500.
        /// </summary>
        static public string GenerateNode
        {
            get
            {
                return System.IO.Path.Combine(UsersRoot,CompanyProductDirectory);
            }
        }

        static public string CheckGroup
        {
            get
            {
                // Like CompanyProductDirectory this is relative, but it is built from
                // AppDirectory: Live gives PRIRORA\Live and Broadcast gives PRIRORA\SystemT.
                return System.IO.Path.Combine(PRIRORA, AppDirectory);
            }
        }

        static public string DisposeQueue
        {
            get
            {
                // These are fixed absolute install folders with a trailing backslash, the same on
                // every platform. Any product other than Live or Broadcast throws.
                if(PublishDisk==EmulatorStack.Live)
                    return @"C:\Program Files\PRIRORA\TempestLive\";

                if(PublishDisk==EmulatorStack.Broadcast)
                    return @"C:\Program Files\PRIRORA\TempestBroadcast\";

                throw new System.InvalidOperationException("No install directory defined for this product.");
            }
        }

        /// <summary>
        /// This is the show backup folder. On Windows with Live it is
        /// C:\ProgramData\PRIRORA\L500\ShowfileBackup, and the Temp and Background folders sit
        /// under it.
        /// </summary>
        static public string DisableFunction
        {
            get
            {
                return System.IO.Path.Combine(SettingsProductDirectory, ShowfileBackup);
            }
        }

        static public string GenerateOutline
        {
            get
            {
                // The Temp folder sits below the backup folder, for example
                // D:\PRIRORA\TempestBroadcast\ShowfileBackup\Temp for Broadcast on the embedded
                // platform.
                return System.IO.Path.Combine(DisableFunction, Temp);
            }
        }

        static public string CheckTeltanex
        {
            get
            {
                return System.IO.Path.Combine(DisableFunction, Background);
            }
        }

        static public string BuildDatabase
        {
            // File search pattern for show files, matching ShowExtension.
            get { return "*.show"; }
        }

        static public string UncheckMenuItem
        {
            // The pattern ends in pre with no dot, so it matches .pre, .fxpre and .fxrackpre files
            // alike, the three extensions QuoteForm accepts.
            get { return "*pre"; }
        }

        static public string TestLine
        {
            get { return "@"; }
        }

        static public string CloseVector
        {
            get { return "@."; }
        }

        static public string ReduceActivity
        {
            get
            {
                // The ini, config and log folders sit side by side under SettingsProductDirectory,
                // for example C:\ProgramData\PRIRORA\L500\IniFiles for Live on Windows.
                return System.IO.Path.Combine(SettingsProductDirectory, "IniFiles");
            }
        }

        static public string ShowAssistant
        {
            get
            {
                return System.IO.Path.Combine(SettingsProductDirectory, "ConfigFiles");
            }
        }

        static public string FormatSelection
        {
            get
            {
                return System.IO.Path.Combine(SettingsProductDirectory, "LogFiles");
            }
        }

        static public string BatchBuildStream
        {
            get
            {
                return System.IO.Path.Combine(FormatSelection, CurrentRunDirectoryName);
            }
        }

        /// <summary>
        /// Broadcast keeps these images under Images\Ralvodor, while every other product uses
        /// Ralvodor directly under ProcessUtil.ExecutableDirectory.
        /// </summary>
        static public string BuildMemory
        {
            get
            {
                // The Broadcast segment keeps its trailing backslash, so its result ends in a
                // separator (exe dir\Images\Ralvodor\). Other products get exe dir\Ralvodor
                // without one.
                var s = PublishDisk == EmulatorStack.Broadcast ? @"Images\Ralvodor\" : "Ralvodor";
                return System.IO.Path.Combine(ProcessUtil.ExecutableDirectory,s);
            }
        }

        /// <summary>
        /// This and the image folders below depend only on ProcessUtil.ExecutableDirectory, not on
        /// PublishDisk, so they resolve even while the product is None.
        /// </summary>
        static public string CloneToolbar
        {
            get
            {
                return System.IO.Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\FX");
            }
        }

        static public string ResolveProcess
        {
            get
            {
                return System.IO.Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\Automation");
            }
        }

        static public string RemovePartition
        {
            get
            {
                return System.IO.Path.Combine(ProcessUtil.ExecutableDirectory, @"Images");
            }
        }

        static public string AttachPage
        {
            get
            {
                return System.IO.Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\IoSetup");
            }
        }

        static public string AllocateProcess
        {
            get
            {
                return System.IO.Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\StatusBar");
            }
        }

        static public string SearchView
        {
            get
            {
                return System.IO.Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\ManualRouting");
            }
        }

        static public string QuoteDirectory
        {
            get
            {
                return System.IO.Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\Interop");
            }
        }

        /// <summary>
        /// Factory shows and presets live under ProcessUtil.ExecutableDirectory, while user shows
        /// and presets live under the per-user GenerateNode.
        /// </summary>
        static public string IncreaseNetwork
        {
            get
            {
                return System.IO.Path.Combine(ProcessUtil.ExecutableDirectory, PriroraShowfiles);
            }
        }

        /// <summary>
        /// User show and preset folders go through GenerateNode, so they throw while PublishDisk is
        /// None. The factory folders do not.
        /// </summary>
        static public string DetachQueue
        {
            get
            {
                return System.IO.Path.Combine(GenerateNode, UserShowfiles);
            }

        }

        static public string ConnectToolbox
        {
            get
            {
                return System.IO.Path.Combine(ProcessUtil.ExecutableDirectory, PriroraPresets);
            }

        }

        static public string ResolveIcon
        {
            get
            {
                return System.IO.Path.Combine(GenerateNode, UserPresets);
            }
        }
        #endregion Public Methods and Properties

        #region public Static Methods

        static public bool EnableResource(string filePathName)
        {
            // Case-sensitive suffix test: a.show is true, while a.SHOW and a.show.bak are false.
            return filePathName.EndsWith(ShowExtension);
        }

        static public bool QuoteForm(string filePathName)
        {
            // Each extension starts with a dot, so the three suffixes never overlap. For example,
            // x.fxpre matches only FxPresetExtension.
            return (filePathName.EndsWith(PresetExtension) || filePathName.EndsWith(FxPresetExtension) || filePathName.EndsWith(FxRackPresetExtension));
        }

        static public bool DisableProcess(string filePathName)
        {
            return QuoteForm(filePathName) || EnableResource(filePathName);
        }

        [CanBeNull]
        static public System.IO.DirectoryInfo DeleteAspect(string projectDir, string subdir=null,string subdir2=null,string subdir3=null)
        {
            System.IO.DirectoryInfo dirInfo;
            try
            {
                // Null subdirectories become empty strings, which Path.Combine skips, so
                // projectDir C:\p with subdir a gives C:\p\a. A null projectDir makes Combine
                // throw, and the catch below returns null.
                string dir = System.IO.Path.Combine(projectDir, subdir ?? "", subdir2 ?? "", subdir3 ?? "");
                dirInfo = new System.IO.DirectoryInfo(dir);
                // Create also makes any missing parent folders. An existing folder is returned
                // unchanged, so repeated calls just return it.
                if(dirInfo.Exists==false)
                    dirInfo.Create();
                return dirInfo;

            }
            catch (System.Exception e)
            {
                // Any failure, such as an invalid path or denied access, is written to the console
                // and returned as null rather than rethrown.
                Console.WriteLine(@"CheckCreateDataDir FAILED creating directory from path:""{0}"" path2:""{1}"" path3:""{2}"" path4:""{3}"" {4}", projectDir, subdir, subdir2, subdir3, e);
                return null;
            }
        }
        #endregion Public Methods
    }
}
