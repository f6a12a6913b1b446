/*
 * Central table of folder paths, file names and extensions for the application's data. Each folder
 * path is rebuilt with Path.Combine on every access, from a per-user root or a shared root chosen
 * by CurrentStorageMode: the D drive root for both in DataDrive mode, and LocalApplicationData or
 * C:\ProgramData in Local mode. Some preset and showfile folders sit under the executable's
 * directory instead. UncheckTemplate builds a path from up to four parts, creates the directory if
 * it is missing, and on failure logs and returns null.
 */
using System;
using System.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    public static class XmlFileLayout
    {

        /// <summary>
        /// Selects which pair of roots UserRoot and SharedRoot return.
        /// </summary>
        private enum StorageMode
        {
            DataDrive,
            Local
        }

        private static StorageMode CurrentStorageMode
        {
            get
            {

                // ProcessUtil.IsOnAConsole decides whether both roots go to the data drive or the
                // local defaults.
                return ProcessUtil.IsOnAConsole ? StorageMode.DataDrive : StorageMode.Local;
            }
        }

        private const string VendorDir = "PRIRORA";
        private const string ProductDir = "L500";
        private const string ShowfileBackupDir = "ShowfileBackup";
        private const string BackgroundDir = "Background";
        private const string TempDir = "Temp";
        private const string UserShowfilesDir = "UserShowfiles";
        private const string VendorShowfilesDir = "PRIRORAShowfiles";
        private const string UserPresetsDir = "UserPresets";
        private const string VendorPresetsDir = "PRIRORAPresets";

        private static string LocalAppDataRoot
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }
        }

        /// <summary>
        /// In DataDrive mode the user and shared roots are the same drive root, so per-user and
        /// shared folders share one product directory there.
        /// </summary>
        private static string DataDriveUserRoot { get { return @"D:\"; } }

        private static string ProgramDataRoot { get { return @"C:\ProgramData"; } }

        private static string DataDriveSharedRoot { get { return @"D:\"; } }


        private static string UserRoot
        {
            get
            {
                // Any mode other than DataDrive falls through to the local default.
                switch (CurrentStorageMode)
                {
                    case StorageMode.DataDrive:
                        return DataDriveUserRoot;
                }
                return LocalAppDataRoot;
            }
        }

        private static string SharedRoot
        {
            get
            {
                switch (CurrentStorageMode)
                {
                    case StorageMode.DataDrive:
                        return DataDriveSharedRoot;
                }
                return ProgramDataRoot;
            }
        }

        private static string ProductSubPath
        {
            get
            {
                // Relative vendor-then-product segment, appended to both roots.
                return Path.Combine(VendorDir, ProductDir);
            }
        }

        private static string SharedProductDir
        {
            get
            {
                return Path.Combine(SharedRoot, ProductSubPath);
            }
        }

        public static string AddPlugin
        {
            get
            {
                // The per-user product folder, e.g. LocalApplicationData\PRIRORA\L500 in Local
                // mode.
                return Path.Combine(UserRoot, ProductSubPath);
            }
        }

        public static string CloseStore
        {
            get
            {
                // Backups always go under the shared root,
                // C:\ProgramData\PRIRORA\L500\ShowfileBackup in Local mode.
                return Path.Combine(SharedProductDir, ShowfileBackupDir);
            }
        }

        public static string HideBuilder
        {
            get
            {
                // Temp and Background are nested inside the backup folder, not beside it.
                return Path.Combine(CloseStore, TempDir);
            }
        }

        public static string EditToolbox
        {
            get
            {
                return Path.Combine(CloseStore, BackgroundDir);
            }
        }

        /// <summary>
        /// Plain file names with no directory part, meant to be combined with the folders above.
        /// </summary>
        public const string activeTimer = "PrjState.xml";
        public const string activeOutput = "Clients.dat";
        public const string currentOptions = "Info.xml";
        public const string containerCount = "Notes.xml";

        public const string windowToken = "data";
        public const string previousSyncObject = "PathPresets";
        public const string currentUrl = "FXPresets";
        public const string categoryInstance = "FXRackPresets";
        public const string currentUserData = "CurrentRun";

        public const string categoryAvailable = @"PRIRORATempestLiveDataBackup";
        /// <summary>
        /// Search pattern matching any file with the showfile extension, that is "*.show".
        /// </summary>
        public static string NavigateDevice
        {
            get
            {
                return "*" + idHeader;
            }
        }

        /// <summary>
        /// The pattern "*pre" also matches names ending in .fxpre and .fxrackpre, the same set that
        /// IncreaseClient accepts.
        /// </summary>
        public static string ReduceResource
        {
            get
            {
                return "*pre";
            }
        }

        public const string idHeader = ".show";
        public const string rootColor = ".pre";
        public const string managerHandle = ".fxpre";
        public const string handlerCache = ".fxrackpre";
        public const string parentVariable = ".ini";
        public const string childManager = ".cfg";

        /// <summary>
        /// Uses the culture-aware, case-sensitive EndsWith, so "A.SHOW" is not recognized; a null
        /// token throws.
        /// </summary>
        public static bool CloseDrive(string token)
        {
            return token.EndsWith(idHeader);
        }

        /// <summary>
        /// True for any of the three preset extensions. ".fxpre" and ".fxrackpre" do not end in
        /// ".pre", so each needs its own test.
        /// </summary>
        public static bool IncreaseClient(string token)
        {
            return token.EndsWith(rootColor)
                || token.EndsWith(managerHandle)
                || token.EndsWith(handlerCache);
        }

        /// <summary>
        /// Accepts any showfile or preset file name.
        /// </summary>
        public static bool RemoveBuilder(string token)
        {
            return IncreaseClient(token)
                || CloseDrive(token);
        }

        /// <summary>
        /// The ini, config and log folders live directly under the shared product directory.
        /// </summary>
        public static string LoadMemory
        {
            get
            {
                return Path.Combine(SharedProductDir, "IniFiles");
            }
        }

        public static string PublishBookmark
        {
            get
            {
                return Path.Combine(SharedProductDir, "ConfigFiles");
            }
        }

        public static string ExtractDevice
        {
            get
            {
                return Path.Combine(SharedProductDir, "LogFiles");
            }
        }

        public static string ShowSymbol
        {
            get
            {
                // Log subfolder for the current run, LogFiles\CurrentRun under the shared product
                // directory.
                return Path.Combine(ExtractDevice, currentUserData);
            }
        }

        public static string OrderTeltanex
        {
            get
            {
                // This folder and the vendor showfile and preset folders below are under the
                // executable's directory rather than either root, while CheckPlugin and CloneNode
                // put their per-user counterparts under AddPlugin.
                return Path.Combine(ProcessUtil.ExecutableDirectory, "Ralvodor");
            }
        }

        public static string TestPackage
        {
            get
            {
                return Path.Combine(ProcessUtil.ExecutableDirectory, VendorShowfilesDir);
            }
        }

        public static string CheckPlugin
        {
            get
            {
                return Path.Combine(AddPlugin, UserShowfilesDir);
            }
        }

        public static string OrderProject
        {
            get
            {
                return Path.Combine(ProcessUtil.ExecutableDirectory, VendorPresetsDir);
            }
        }

        public static string CloneNode
        {
            get
            {
                return Path.Combine(AddPlugin, UserPresetsDir);
            }
        }

        public static DirectoryInfo UncheckTemplate(string dir, string parentDirName = null, string childDirName = null, string dateDirName = null)
        {
            try
            {
                // Empty strings replace null parts, and Path.Combine skips empty parts, e.g. dir
                // "X" with parentDirName "A" and the rest null gives X\A.
                string newDir = Path.Combine(dir, parentDirName ?? "", childDirName ?? "", dateDirName ?? "");
                DirectoryInfo di = new DirectoryInfo(newDir);
                if (!di.Exists)
                {
                    // Create also makes any missing parent folders, so a deep path needs no
                    // earlier setup.
                    di.Create();
                }
                return di;
            }
            catch (Exception ex)
            {
                // Any failure, such as an invalid path or denied access, is printed with all four
                // parts and the exception, and the caller gets null instead of an exception.
                Console.WriteLine("CheckCreateDataDir FAILED creating directory from path:\"{0}\" path2:\"{1}\" path3:\"{2}\" path4:\"{3}\" {4}", dir, parentDirName, childDirName, dateDirName, ex);
                return null;
            }
        }
    }
}
