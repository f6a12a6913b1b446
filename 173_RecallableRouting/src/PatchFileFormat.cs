using System;

namespace RecallableRouting
{
    /// <summary>
    /// Version written to and required by patch files; a change here makes older files fail on
    /// import.
    /// </summary>
    static class PatchFileFormat
    {
        // Increment this `major' when you make substantial changes to the document format
        // that might compromise backwards compatability
        private const int Major = 1;

        private const int Minor = 0;

        private const int Build = 0;
        public const string InformationSection = "Information";
        public const string PatchDataSection = "PatchData";

        private static readonly Version currentVersion = new Version( major: Major, minor: Minor, build: Build, revision: 0 );

        public static Version CurrentVersion { get { return currentVersion; } }
    }
}
