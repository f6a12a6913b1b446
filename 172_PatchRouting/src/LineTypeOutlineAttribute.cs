using System;

namespace PatchRouting
{
    /// <summary>
    /// Section names and the patch data format version written to and expected in files.
    /// </summary>
    internal static class LineTypeOutlineAttribute
    {
        private const int currentVersionMajor = 1;
        private const int currentVersionMinor = 0;
        private const int currentBuild = 0;

        public const string Information = "Information";
        public const string PatchData = "PatchData";

        /// <summary>
        /// This is the key that ResourceDictionaryOutlineAttribute uses to choose a row converter,
        /// so a file's version must equal it exactly.
        /// </summary>
        private static readonly Version currentVersion = new Version(currentVersionMajor, currentVersionMinor, currentBuild, 0);

        public static Version CurrentVersion
        {
            get
            {
                return currentVersion;
            }
        }
    }
}
