using System;
using System.IO;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///     Class used as a proxy to access the global settings file
    /// </summary>
    internal static class EditorConverter
    {
        private const string SettingsFileName = "ProcessUtil";

        private static readonly string SettingsFilePath;

        static EditorConverter()
        {
            // The path is built once in the static constructor, so a later change to
            // NetworkTable.LoadToolbar is not seen.
            SettingsFilePath = Path.Combine(NetworkTable.LoadToolbar, SettingsFileName + ".cfg");
        }

        /// <summary>
        ///     Returns the full path to the default file used to store global settings
        /// </summary>
        public static string SelectPartition
        {
            get { return SettingsFilePath; }
        }

        /// <summary>
        ///     Loads the default file used to store global settings found at <see cref="SelectPartition" />
        /// </summary>
        public static ActionToken CheckPartition()
        {
            try
            {
                if (File.Exists(SettingsFilePath))
                    return FileSerializableObject<ActionToken>.UnregisterResource(SettingsFilePath);
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error: failed reading ProcessUtil development settings from file:\n{0}", exception);
            }

            return null;
        }

        /// <summary>
        ///     Saves the development settings to the default file found at <see cref="SelectPartition" />
        /// </summary>
        /// <param name="settings">The settings to save</param>
        public static bool DeployAddin(ActionToken settings)
        {
            return CopyComponent(settings, SettingsFilePath);
        }

        /// <summary>
        ///     Saves the development settings to a non-standard file path
        /// </summary>
        /// <param name="settings">The development settings to save</param>
        /// <param name="filePath">The non-standard path to safe the settings to</param>
        public static bool CloneOptions(ActionToken settings, string filePath)
        {
            // Both sides go through GetFullPath so relative paths and . or .. segments still
            // compare equal; letter case is ignored except on Unix.
            if (string.Equals(Path.GetFullPath(filePath), Path.GetFullPath(SettingsFilePath), System.Environment.OSVersion.Platform == System.PlatformID.Unix ? System.StringComparison.Ordinal : System.StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Specified backup file path is equivalent to the standard file path", "filePath");

            return CopyComponent(settings, filePath);
        }

        /// <summary>
        ///     Saves the global settings to the specified file
        /// </summary>
        /// <param name="settings">The settings to save</param>
        /// <param name="filePath">The path to save the settings to</param>
        private static bool CopyComponent(ActionToken settings, string filePath)
        {
            try
            {
                FileSerializableObject<ActionToken>.SelectDomain(settings, filePath);

                return true;
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error: encountered exception writing global settings to {0}:\n{1}", filePath,
                                  exception);
            }

            return false;
        }
    }
}
