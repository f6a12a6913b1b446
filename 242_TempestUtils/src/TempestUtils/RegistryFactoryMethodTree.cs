using System;
using System.IO;
using PRIRORA.TalbeVik;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestUtils
{
    /// <summary>
    /// Internal class that might read development/test settings from a file to use in place of registry settings.
    /// </summary>
    internal static class RegistryFactoryMethodTree
    {
        private const string processUtilName = "ProcessUtil";
        
        /// <summary>
        /// Fixed at type initialization from the configuration directory, so every read and write
        /// in this class uses the same file.
        /// </summary>
        private static readonly string standardFilePath = Path.Combine(SystemFilePaths.ConfigFileDir, processUtilName + ".cfg");

        /// <summary>
        /// Gets the path of the standard development settings configuration file.
        /// </summary>
        public static string RebuildServer
        {
            get
            {
                return RegistryFactoryMethodTree.standardFilePath;
            }
        }

        /// <summary>
        /// Attempts to read developer settings.  Returns null if there are no developer settings.
        /// </summary>
        /// <returns>A GlobalSettings object if there are developer settings to read, otherwise null.</returns>
        public static GlobalSettings CheckDatabase()
        {
            try
            {
                if (File.Exists(RegistryFactoryMethodTree.standardFilePath))
                {
                    // Reaching this line means a standard file exists, so its contents replace
                    // normal settings; a file that fails to deserialize is logged below and
                    // treated as absent.
                    return FileSerializableObject<GlobalSettings>.DeserializeViaXmlSerializer(RegistryFactoryMethodTree.standardFilePath);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Error: failed reading {0} development settings from file:\n{1}", processUtilName, ex.ToString()));
            }
            // Null means no developer settings, both when the file is missing and when reading it
            // threw.
            return null;
        }

        /// <summary>
        /// Write the specified global settings to the standard development settings configuration file.
        /// </summary>
        /// <returns>True if successful, false otherwise.</returns>
        public static bool SelectDockingPane(GlobalSettings settings)
        {
            return WriteSettingsToFile(settings, RegistryFactoryMethodTree.standardFilePath);
        }

        /// <summary>
        /// Write the specified global settings to the specified development settings configuration file.
        /// </summary>
        /// <param name="filePath">Path to file to write to.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public static bool AllocateBookmark(GlobalSettings settings, string filePath)
        {
            // Comparing full paths catches relative or differently written forms of the standard
            // path, so a backup write can never overwrite the standard file that CheckDatabase
            // reads as test settings.
            if (string.Equals(Path.GetFullPath(filePath), Path.GetFullPath(RegistryFactoryMethodTree.standardFilePath), System.Environment.OSVersion.Platform == System.PlatformID.Unix ? System.StringComparison.Ordinal : System.StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Specified backup file path is equivalent to the standard file path", "filePath");
            }
            return WriteSettingsToFile(settings, filePath);
        }

        /// <summary>
        /// Actually attempt to write global settings to specified configuration file.
        /// </summary>
        /// <param name="filePath">Path to which to write settings file.</param>
        /// <returns>True if successful, false otherwise.</returns>
        private static bool WriteSettingsToFile(GlobalSettings settings, string filePath)
        {
            try
            {
                // Any exception here, such as a missing directory or denied access, is reported on
                // the console and turned into a false result rather than propagated.
                FileSerializableObject<GlobalSettings>.SerializeViaXmlSerializer(settings, filePath);

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Error: encountered exception writing global settings to {0}:\n{1}", filePath, ex.ToString()));
            }
            return false;
        }
    }
}
