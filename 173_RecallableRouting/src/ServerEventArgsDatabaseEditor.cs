namespace RecallableRouting
{
    using System;

    /// <summary>
    /// Class to store version information.
    /// </summary>
    internal static class ServerEventArgsDatabaseEditor
    {
        /// <summary>
        /// Major Version.
        /// </summary>
        private const int MajorVersion = 1;
        
        /// <summary>
        /// Minor Version.
        /// </summary>
        private const int MinorVersion = 0;

        /// <summary>
        /// Build Version.
        /// </summary>
        private const int BuildVersion = 0;

        /// <summary>
        /// The CSV Information Header label.
        /// </summary>
        public const string variableHandle = "Information";

        /// <summary>
        /// The CSV Patch Data Header label.
        /// </summary>
        public const string idAvailable = "PatchData";
        
        /// <summary>
        /// The current version of the Recallable Routing data.
        /// </summary>
        private static readonly Version currentVersion = new Version(1, 0, 0, 0);

        /// <summary>
        /// The Version.
        /// </summary>
        public static Version CurrentVersion
        {
            // If we make any change to the file format or behaviour we need to increment the version.
            get { return currentVersion; }
        }
    }
}
