using System;

namespace PatchRouting
{
    /// <summary>
    /// Provides the version and section names of the patch data
    /// </summary>
    internal static class DatabaseInfoActivityQueue
    {
        /// <summary>
        /// Written to the header as "V1.0" and used as the key for the reader/writer.
        /// </summary>
        private static readonly Version currentVersion = new Version(1, 0, 0, 0);
        private const int majorVersion = 1;
        private const int minorVersion = 0;
        private const int buildNumber = 0;
        /// <summary>
        /// Name of the header section.
        /// </summary>
        public const string nodeLength = "Information";
        /// <summary>
        /// Name of the patch rows section.
        /// </summary>
        public const string nextReason = "PatchData";

        public static Version CurrentVersion => currentVersion;
    }
}
