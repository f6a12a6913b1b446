using System;
using System.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    internal static class ProcessInfo
    {
        private const string FileName = "ProcessUtil";
        private static readonly string settingsFilePath;

        static ProcessInfo()
        {
            // Resolves to ProcessUtil.cfg inside the DisposeActivity folder, fixed once per
            // process.
            settingsFilePath = Path.Combine(BookmarkDictionary.DisposeActivity, FileName + ".cfg");
        }

        /// <summary>
        /// Returns location of the settings file.
        /// </summary>
        /// <returns>File path of the settings.</returns>
        public static string SaveStore { get { return settingsFilePath; } }

        /// <summary>
        /// Retrieve ProcessUtil settings from storage, returns them or null.
        /// </summary>
        /// <returns>On success, singleton properties, else null.</returns>
        public static ConnectionTable ExitContext()
        {
            try
            {
                // A missing file returns null without any message, the same as a failed read.
                if (File.Exists(settingsFilePath))
                {
                    return FileSerializableObject<ConnectionTable>.SelectForm(settingsFilePath);
                }
            }
            catch (Exception e)
            {
                // Read errors go to the console only and give back null, so callers must handle
                // null.
                Console.WriteLine("Error: failed reading ProcessUtil development settings from file:\n{0}", e);
            }
            return null;
        }

        /// <summary>
        /// Update stored global settings in the standard file.
        /// </summary>
        /// <param name="nameInstance">ProcessUtil to save to the update file.</param>
        /// <returns>(Bool) True on success</returns>
        public static bool ClearComponent(ConnectionTable nameInstance) { return WriteSettings(nameInstance, settingsFilePath); }

        /// <summary>
        /// Write global settings to a backup file other than the standard file.
        /// </summary>
        /// <param name="nameInstance">ProcessUtil to save to the backup file.</param>
        /// <param name="handlerHandle">Full name of the file to backup ProcessUtil to.</param>
        /// <returns>(Bool) True on success</returns>
        public static bool CloseDirectory(ConnectionTable nameInstance, string handlerHandle)
        {
            // Both paths are made absolute before comparing, so relative and absolute forms of the
            // same file are caught; the test ignores letter case except on Unix.
            if (string.Equals(Path.GetFullPath(handlerHandle), Path.GetFullPath(settingsFilePath), Environment.OSVersion.Platform == PlatformID.Unix ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
            {
                // Keeps a backup from overwriting the standard settings file; use ClearComponent
                // to write that file.
                throw new ArgumentException("Specified backup file path is equivalent to the standard file path", "filePath");
            }

            return WriteSettings(nameInstance, handlerHandle);
        }

        private static bool WriteSettings(ConnectionTable settings, string filePath)
        {
            try
            {
                FileSerializableObject<ConnectionTable>.ExitMethod(settings, filePath);
                return true;
            }
            catch (Exception e)
            {
                // Write errors are reported on the console and turned into a false return value,
                // never thrown.
                Console.WriteLine("Error: encountered exception writing global settings to {0}:\n{1}", filePath, e);
            }
            return false;
        }
    }
}
