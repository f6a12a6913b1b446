namespace PRIRORA.UtilsLib
{
    using System;
    using System.IO;

    public static partial class ConditionInvoker
    {
        /// <summary>
        /// Gets the ini files directory.
        /// </summary>
        /// <value>The ini files directory.</value>
        public static string CleanAssembly { get { return Path.Combine(AppDataDirectory, "IniFiles"); } }

        /// <summary>
        /// Gets the config files directory.
        /// </summary>
        /// <value>The config files directory.</value>
        public static string DisconnectPackage { get { return Path.Combine(AppDataDirectory, "ConfigFiles"); } }

        /// <summary>
        /// Gets the log files directory.
        /// </summary>
        /// <value>The log files directory.</value>
        public static string SelectConfig { get { return Path.Combine(AppDataDirectory, "LogFiles"); } }

        /// <summary>
        /// Gets the current run log directory.
        /// </summary>
        /// <value>The current run log directory.</value>
        public static string UncheckPath { get { return Path.Combine(SelectConfig, filterList); } }


        /// <summary>
        /// Gets the Ralvodor image directory.
        /// </summary>
        /// <value>The Ralvodor image directory.</value>
        public static string DeleteProject
        {
            get
            {
                // Only the firstUserData structure nests this folder under Images. Every other
                // structure puts it directly under the root.
                var extraDir = AddResource == PathQueue.firstUserData ? @"Images\Ralvodor\" : "Ralvodor";
                // Image folders are rooted at ProcessUtil.ExecutableDirectory, not at the product
                // data folders, so they do not depend on CurrentStorage.
                return Path.Combine(ProcessUtil.ExecutableDirectory, extraDir);
            }
        }

        /// <summary>
        /// Gets the FX image directory.
        /// </summary>
        /// <value>The FX image directory.</value>
        public static string LoadDeployment { get { return Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\FX"); } }

        /// <summary>
        /// Gets the automation image directory.
        /// </summary>
        /// <value>The automation image directory.</value>
        public static string QuoteView { get { return Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\Automation"); } }

        /// <summary>
        /// Gets the image directory.
        /// </summary>
        /// <value>The image directory.</value>
        public static string UpdateSymbol { get { return Path.Combine(ProcessUtil.ExecutableDirectory, "Images"); } }

        /// <summary>
        /// Gets the IO setup image directory.
        /// </summary>
        /// <value>The IO setup image directory.</value>
        public static string EditMenuItem { get { return Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\IoSetup"); } }

        /// <summary>
        /// Gets the status bar image directory.
        /// </summary>
        /// <value>The status bar image directory.</value>
        public static string LoadActivator { get { return Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\StatusBar"); } }

        /// <summary>
        /// Gets the manual routing image directory.
        /// </summary>
        /// <value>The manual routing image directory.</value>
        public static string ExitDirectory { get { return Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\ManualRouting"); } }

        /// <summary>
        /// Gets the interop image directory.
        /// </summary>
        /// <value>The interop image directory.</value>
        public static string ShowResource { get { return Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\Interop"); } }

        /// <summary>
        /// Gets the channel strip image directory.
        /// </summary>
        /// <value>The channel strip image directory.</value>
        public static string FormatDrive { get { return Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\ChannelStrip"); } }

        /// <summary>
        /// Gets the modal dialog image directory.
        /// </summary>
        /// <value>The modal dialog image directory.</value>
        public static string SelectDomain { get { return Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\ModalDialog"); } }

        /// <summary>
        /// Gets the events image directory.
        /// </summary>
        /// <value>The events image directory.</value>
        public static string FreeAssembly { get { return Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\Events"); } }

        /// <summary>
        /// Gets the IO setup redundancy image directory.
        /// </summary>
        /// <value>The IO setup redundancy image directory.</value>
        public static string UnregisterGroup { get { return Path.Combine(ProcessUtil.ExecutableDirectory, @"Images\IoSetupRedundancy"); } }

        /// <summary>
        /// Gets the name of the PRIRORA showfiles directory.
        /// </summary>
        /// <value>The name of the PRIRORA showfiles directory.</value>
        public static string SaveStub
        {
            // Shipped showfiles sit under the same root as the images. User showfiles below sit
            // under SplitActivity.
            get { return Path.Combine(ProcessUtil.ExecutableDirectory, PRIRORAShowfiles); }
        }

        /// <summary>
        /// Gets the name of the user showfiles directory.
        /// </summary>
        /// <value>The name of the user showfiles directory.</value>
        public static string AllocateToolbar
        {
            // User folders follow UserRootDirectory, so they move with the storage location. Like
            // every product-based path, they throw until a known file structure is set.
            get { return Path.Combine(SplitActivity, UserShowfiles); }
        }

        /// <summary>
        /// Gets the name of the user template directory.
        /// </summary>
        /// <value>The name of the user template directory.</value>
        public static string EnableCondition
        {
            get { return Path.Combine(SplitActivity, UserTemplateShowfiles); }
        }

        /// <summary>
        /// Gets the name of the PRIRORA presets directory.
        /// </summary>
        /// <value>The name of the PRIRORA presets directory.</value>
        public static string EditDockingPane
        {
            get { return Path.Combine(ProcessUtil.ExecutableDirectory, PRIRORAPresets); }
        }

        /// <summary>
        /// Gets the name of the user presets directory.
        /// </summary>
        /// <value>The name of the user presets directory.</value>
        public static string CloneActivity
        {
            get { return Path.Combine(SplitActivity, UserPresets); }
        }

        /// <summary>
        /// Gets the name of the user IO directory.
        /// </summary>
        /// <value>The name of the user IO directory.</value>
        public static string ConnectPage
        {
            get { return Path.Combine(SplitActivity, UserImportExport); }
        }

        /// <summary>
        /// Gets the name of the user offline config files directory.
        /// </summary>
        /// <value>The name of the user offline config files directory.</value>
        public static string ViewSelection
        {
            get { return Path.Combine(SplitActivity, UserOfflineConfigFiles); }
        }

        /// <summary>
        /// Combines the given path parts and creates the directory if it does not exist.
        /// </summary>
        public static DirectoryInfo NavigateStore(string path, string path2 = null, string path3 = null, string path4 = null)
        {
            // Never throws. Any failure is written to Console and null is returned, so callers
            // must check for null.
            try
            {
                // Nulls become "" because Path.Combine rejects null parts and skips empty ones:
                // ("D:\a", "b") gives D:\a\b. A rooted later part discards the earlier ones.
                var di = new DirectoryInfo(Path.Combine(path, path2 ?? "", path3 ?? "", path4 ?? ""));
                // Create also builds missing parent folders.
                if (!di.Exists)
                    di.Create();
                return di;
            }
            catch (Exception ex)
            {
                Console.WriteLine("CheckCreateDataDir FAILED creating directory from path:\"{0}\" path2:\"{1}\" path3:\"{2}\" path4:\"{3}\" {4}", path, path2, path3, path4, ex);
                return null;
            }
        }
    }
}
