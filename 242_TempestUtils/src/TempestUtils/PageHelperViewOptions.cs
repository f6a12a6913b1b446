using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using System;
using System.IO;

namespace PRIRORA.TempestUtils
{
    /// <summary>
    /// Abstraction to support access to global settings from the configuration file.
    /// </summary>
    internal static class PageHelperViewOptions
    {
        /// <summary>
        /// The base name of the configuration file for ProcessUtil.cs's global settings.
        /// </summary>
        private const string nameToken = "ProcessUtil";

        /// <summary>
        /// Fully-qualified path of the configuration file for ProcessUtil.cs's global settings.
        /// </summary>
        private static readonly string reasonCount;

        /// <summary>
        /// Initializes the static fields of the PageHelperViewOptions.cs class.
        /// </summary>
        static PageHelperViewOptions()
        {
            // Resolved once per process in the static constructor, so later changes to
            // ConfigFileDir do not move this file.
            reasonCount = Path.Combine(PRIRORA.TalbeVik.SystemFilePaths.ConfigFileDir, $"{nameToken}.cfg");
        }

        /// <summary>
        /// Provide the non-backed-up standard path to the configuration file for ProcessUtil.cs's global settings.
        /// </summary>
        public static string CheckComponent => reasonCount;

        /// <summary>
        /// Read global settings from the file at the standard location.
        /// </summary>
        /// <returns>The global settings read from the file, or null if the file does not exist or cannot be read.</returns>
        public static GlobalSettings CleanAspect()
        {
            try
            {
                // A missing file is the normal case, not an error, so it returns null without
                // logging anything.
                if (File.Exists(reasonCount))
                {
                    return FileSerializableObject<GlobalSettings>.DeserializeViaXmlSerializer(reasonCount);
                }
            }
            catch (Exception exc)
            {
                // Any read or deserialization failure is logged and swallowed, so callers see the
                // same null as for a missing file.
                Console.WriteLine("Error: failed reading ProcessUtil development settings from file:\n{0}", exc);
            }

            return null;
        }

        /// <summary>
        /// Write the specified global settings to the file at the standard location.
        /// </summary>
        /// <param name="nameToken">The global settings to write the specified file.</param>
        /// <returns>True if this operation succeeds, otherwise false.</returns>
        public static bool SortVector(GlobalSettings nameToken)
        {
            // The path is fixed to the standard file, so the backup-path check in DisposeGroup is
            // skipped here.
            return QuoteActivity(nameToken, reasonCount);
        }

        /// <summary>
        /// Write the specified global settings to the file at the specified location, which must not be the normal ProcessUtil configuration file location.
        /// </summary>
        /// <param name="nameToken">The global settings to write the specified file.</param>
        /// <param name="reasonCount">The file path to write to; this must not be the normal ProcessUtil file location.</param>
        /// <returns>True if this operation succeeds, otherwise false.</returns>
        /// <exception cref="ArgumentException">The specified file path is the standard config file path.</exception>
        public static bool DisposeGroup(GlobalSettings nameToken, string reasonCount)
        {
            // Both sides are normalized with Path.GetFullPath, so a relative path or a different
            // spelling of the standard file still counts as the standard file and is rejected.
            if (string.Equals(Path.GetFullPath(reasonCount), Path.GetFullPath(PageHelperViewOptions.reasonCount), Environment.OSVersion.Platform == PlatformID.Unix ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
            {
                // Writing through this method never touches the standard config file; that file is
                // written only through SortVector.
                throw new ArgumentException($"Specified backup file path is equivalent to the standard file path", "filePath");
            }

            return QuoteActivity(nameToken, reasonCount);
        }

        /// <summary>
        /// Write the specified global settings to file.
        /// </summary>
        /// <param name="nameToken">The global settings to write to the file.</param>
        /// <param name="reasonCount">The file path to write to.</param>
        /// <returns>True if this operation succeeds, otherwise false.</returns>
        private static bool QuoteActivity(GlobalSettings nameToken, string reasonCount)
        {
            try
            {
                // Serialization errors, including IO and XmlSerializer failures, are turned into a
                // false return and never reach the caller as exceptions.
                FileSerializableObject<GlobalSettings>.SerializeViaXmlSerializer(nameToken, reasonCount);
                return true;
            }
            catch (Exception exc)
            {
                Console.WriteLine("Error: encountered exception writing global settings to {0}:\n{1}", reasonCount, exc);
            }
            return false;
        }
    }
}
