/*
 * Loads and saves an AssemblyResolver settings object in a fixed ProcessUtil.cfg file under
 * SystemFilePaths.ConfigFileDir, using FileSerializableObject. Failures are written to the console
 * and reported as null or false instead of being thrown. A second save method writes to another
 * path but refuses the standard file.
 */
using System.IO;

using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib {
    internal static class DialogEditor {
        const string ConfigName = "ProcessUtil";
        static readonly string settingsFilePath;

        static DialogEditor() {
            // The path is fixed once, when the class is first used.
            settingsFilePath = Path.Combine(SystemFilePaths.ConfigFileDir, "ProcessUtil.cfg");
        }

        public static string PublishProject => settingsFilePath;

        public static AssemblyResolver ListView() {
            try {
                // A missing file returns null without any message; a read error also returns null
                // after logging, so callers get the same result in both cases.
                if(File.Exists(settingsFilePath)) {
                    return FileSerializableObject<AssemblyResolver>.UpdateTreeNode(settingsFilePath);
                }
            }
            catch(System.Exception x) {
                System.Console.WriteLine("Error: failed reading ProcessUtil development settings from file:\n{0}", x);
            }

            return null;
        }

        public static bool CleanFunction(AssemblyResolver settings) {
            return UpdateDirectory(settings, settingsFilePath);
        }

        public static bool JoinMemory(AssemblyResolver settings, string filePath) {
            // Both paths are made absolute first, so a relative path that points at the standard
            // file is also rejected; the comparison is case-sensitive only on Unix.
            if(string.Equals(Path.GetFullPath(filePath), Path.GetFullPath(settingsFilePath), System.Environment.OSVersion.Platform == System.PlatformID.Unix ? System.StringComparison.Ordinal : System.StringComparison.OrdinalIgnoreCase)) {
                throw new System.ArgumentException("Specified backup file path is equivalent to the standard file path", "filePath");
            }

            return UpdateDirectory(settings, filePath);
        }

        /// <summary>
        /// Shared writer for both save methods: returns true on success, and logs the exception and
        /// returns false on failure.
        /// </summary>
        static bool UpdateDirectory(AssemblyResolver settings, string filePath) {
            try {
                FileSerializableObject<AssemblyResolver>.AddOutline(settings, filePath);
                return true;
            }
            catch(System.Exception x) {
                System.Console.WriteLine("Error: encountered exception writing global settings to {0}:\n{1}", filePath, x);
            }

            return false;
        }
    }
}
